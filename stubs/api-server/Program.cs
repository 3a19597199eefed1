// Stand-in for the platform's server, used to run and test the launcher: the HTTP API (POST, JSON),
// its sign-in / content sign-in / sign-out pages, the launcher download and the SignalR hub
// (/hub/general). Answers are computed from data.json and the state kept in memory; GET /stub/state
// shows that state, POST /stub/... switches maintenance, expires two-step codes, makes an API's next
// answer an error and changes the served launcher version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ocean.Commons;
using Ocean.Commons.Defines;
using Ocean.Commons.Models;
using Ocean.Commons.Models.Protocols;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? Environment.GetEnvironmentVariable("API_URLS") ?? "http://127.0.0.1:5100");
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.Services.AddSignalR();
var data = JsonUtility.DeserializeFromJsonString<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var stub = new Stub(data);
builder.Services.AddSingleton(stub);
var app = builder.Build();

// The launcher download: a small script naming the served version, and its SHA-256
var download = Encoding.UTF8.GetBytes("#!/bin/sh\necho \"launcher " + data.launcher.version + "\"\n");
var downloadSha256 = Convert.ToHexString(SHA256.HashData(download)).ToLowerInvariant();

string Base(HttpContext ctx) => ctx.Request.Scheme + "://" + ctx.Request.Host;
IResult Json(HttpContext ctx, object obj, int status = 200) =>
    Results.Content(JsonUtility.ToJson(obj).Replace("{base}", Base(ctx)), "application/json", Encoding.UTF8, status);
IResult Html(string body) =>
    Results.Content("<!DOCTYPE html><html><body>" + body + "</body></html>", "text/html", Encoding.UTF8);
async Task<T> Body<T>(HttpContext ctx) => JsonUtility.ToObj<T>(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
string NewToken() => Guid.NewGuid().ToString("N");
string NewCode() => Random.Shared.Next(100000, 1000000).ToString();

// An API endpoint: error -> 400 {"error_code": name}
void Api<T>(string path, Func<T, HttpContext, object> handler)
{
    app.MapPost(path, async (HttpContext ctx) =>
    {
        var req = await Body<T>(ctx);
        try
        {
            lock (stub)
            {
                if (stub.next_errors.Remove(path, out var error))
                {
                    return Json(ctx, new { error_code = (string)error["error_code"] }, (int?)error["status"] ?? 400);
                }
                return Json(ctx, handler(req, ctx) ?? new { });
            }
        }
        catch (Exception e)
        {
            if (e is not ApiError)
            {
                Console.WriteLine("[api-server] " + path + " " + e.Message);
            }
            return Json(ctx, new { error_code = (e is ApiError ae ? ae.Code : ErrorCode.Error).ToString() }, 400);
        }
    });
}

// Maintenance switch: every /api/* answers 503
app.Use(async (ctx, next) =>
{
    MaintenanceInfo maintenance;
    lock (stub)
    {
        maintenance = stub.api_maintenance;
    }
    if (maintenance != null && ctx.Request.Path.StartsWithSegments("/api"))
    {
        await Json(ctx, new { error_code = nameof(ErrorCode.Maintenance), maintenance_info = maintenance }, 503).ExecuteAsync(ctx);
        return;
    }
    await next();
});

// ---- sign-in
Api<GetAccessUrlRequestModel>("/api/login/url", (r, ctx) =>
{
    var token = NewToken();
    stub.login_tokens[token] = null;
    return new GetAccessUrlResponseModel
    {
        access_url = Base(ctx) + "/signin?token=" + token + "&redirect_uri=" + Uri.EscapeDataString(Base(ctx) + "/signin/done"),
        access_token = token,
        cache_clear_date = data.cache_clear_date,
    };
});
Api<GetLoginStateRequestModel>("/api/login/state", (r, ctx) =>
{
    if (!stub.login_tokens.TryGetValue(r.access_token ?? "", out var accId) || accId == null)
    {
        return new GetLoginStateResponseModel { login_state = LoginState.AuthenticationFailure };
    }
    var a = stub.Data(accId);
    var res = new GetLoginStateResponseModel { login_state = LoginState.Success, acc_id = accId };
    if (a.penalty_date != null)
    {
        res.login_state = LoginState.SuspensionPenalty;
        res.penalty_date = a.penalty_date;
    }
    else if (a.suspended_indefinitely)
    {
        res.login_state = LoginState.SuspensionPenaltyIndefinitely;
    }
    else if (stub.accounts[accId].mailauth)
    {
        res.login_state = LoginState.AuthenticationFailure;
        res.check_auth_code = true;
        res.mail_address = a.mail_address;
    }
    return res;
});
Api<CheckAuthCodeRequestModel>("/api/login/authcode/check", (r, ctx) =>
{
    if (!stub.auth_codes.TryGetValue(r.acc_id ?? "", out var c))
    {
        throw new ApiError(ErrorCode.Error);
    }
    if (c.expired)
    {
        throw new ApiError(ErrorCode.ExpiredLoginAuthCode);
    }
    if (c.failures >= data.max_auth_code_failures)
    {
        throw new ApiError(ErrorCode.CountOverLoginAuthCode);
    }
    if (r.auth_code != c.code)
    {
        c.failures++;
        throw new ApiError(c.failures >= data.max_auth_code_failures ? ErrorCode.CountOverLoginAuthCode : ErrorCode.NotMatchLoginAuthCode);
    }
    stub.auth_codes.Remove(r.acc_id);
    return null;
});
Api<SendMailAuthCodeRequestModel>("/api/login/authcode/sendmail", (r, ctx) =>
{
    if (stub.Data(r.acc_id).send_mail_failed)
    {
        throw new ApiError(ErrorCode.SendMailFailed);
    }
    stub.auth_codes[r.acc_id] = new AuthCode { code = NewCode() };
    return null;
});
app.MapGet("/signin", (string token) => Html("<form action=\"/signin/submit\"><input type=\"hidden\" name=\"token\" value=\"" + WebUtility.HtmlEncode(token) + "\"><select name=\"account\">"
    + string.Concat(data.accounts.Select(a => "<option value=\"" + a.acc_id + "\">" + WebUtility.HtmlEncode(a.acc_id + " " + a.name) + "</option>"))
    + "</select><button>Sign in</button></form>"));
app.MapGet("/signin/submit", (HttpContext ctx, string token, string account) =>
{
    lock (stub)
    {
        if (!stub.login_tokens.ContainsKey(token) || !stub.accounts.ContainsKey(account))
        {
            return Results.BadRequest();
        }
        stub.login_tokens[token] = account;
        if (stub.accounts[account].mailauth)
        {
            // 二段階認証コードを「メール送信」
            stub.auth_codes[account] = new AuthCode { code = stub.Data(account).auth_code };
        }
    }
    return Results.Redirect(Base(ctx) + "/signin/done");
});
app.MapGet("/signin/done", () => Html("<p>Signed in.</p>"));
Api<JObject>("/api/login/log/save", (r, ctx) => stub.Log("/api/login/log/save", r));

// ---- contents
Api<GetContentAccessUrlRequestModel>("/api/content/login/url", (r, ctx) =>
{
    stub.Data(r.acc_id);
    if (stub.Content(r.cuid).maintenance)
    {
        return new GetContentAccessUrlResponseModel { is_maintenance = true };
    }
    var token = NewToken();
    stub.content_tokens[token] = new ContentToken { acc_id = r.acc_id, cuid = r.cuid };
    return new GetContentAccessUrlResponseModel
    {
        access_url = Base(ctx) + "/content/signin?token=" + token + "&redirect_uri=" + Uri.EscapeDataString(Base(ctx) + "/content/signin/done"),
        access_token = token,
    };
});
Api<GetContentLoginStateRequestModel>("/api/content/login/state", (r, ctx) =>
{
    if (!stub.content_tokens.TryGetValue(r.access_token ?? "", out var t) || t.code == null)
    {
        return new GetContentLoginStateResponseModel { login_state = LoginState.AuthenticationFailure };
    }
    return new GetContentLoginStateResponseModel { login_state = LoginState.Success, error_code = BaseError.None, cuid = t.cuid, code = t.code };
});
app.MapGet("/content/signin", (string token) => Html("<form action=\"/content/signin/submit\"><input type=\"hidden\" name=\"token\" value=\""
    + WebUtility.HtmlEncode(token) + "\"><button>Sign in</button></form>"));
app.MapGet("/content/signin/submit", (HttpContext ctx, string token) =>
{
    lock (stub)
    {
        if (!stub.content_tokens.TryGetValue(token, out var t))
        {
            return Results.BadRequest();
        }
        t.code = NewCode();
        stub.content_codes.Add(new { t.acc_id, t.cuid, t.code });
    }
    return Results.Redirect(Base(ctx) + "/content/signin/done");
});
app.MapGet("/content/signin/done", () => Html("<p>Signed in.</p>"));
Api<ContentOceanAuthcodeRequestModel>("/api/content/generate_ocean_authcode", (r, ctx) =>
{
    stub.Data(r.acc_id);
    if (stub.Content(r.content_unique_id).maintenance)
    {
        return new ContentOceanAuthcodeResponseModel { is_maintenance = true };
    }
    var code = NewCode();
    stub.content_codes.Add(new { r.acc_id, cuid = r.content_unique_id, code });
    return new ContentOceanAuthcodeResponseModel { ocean_authcode = code };
});
Api<JObject>("/api/content/login/log/save", (r, ctx) => stub.Log("/api/content/login/log/save", r));
Api<JObject>("/api/content/execute/log/save", (r, ctx) => stub.Log("/api/content/execute/log/save", r));
Api<ContentListRequestModel>("/api/content/list", (r, ctx) =>
{
    stub.Data(r.acc_id);
    return new ContentListResponseModel
    {
        pc_contents = data.contents.Where(c => !c.browser).Select(c => c.info).ToList(),
        browser_contents = data.contents.Where(c => c.browser).Select(c => c.info).ToList(),
        launcher_releasenotes = r.releasenotes ? new LauncherReleaseNotes { release_date = data.launcher.release_date } : null,
    };
});
Api<ContentTabRequestModel>("/api/content/tabs", (r, ctx) =>
{
    var c = stub.Content(r.cuid);
    return new ContentTabResponseModel
    {
        tabs = c.tabs,
        background_url = c.background_url,
        login_type = c.info.login_type,
        font_color = c.info.font_color,
        background_color = c.background_color,
    };
});
// Pages the contents link to (game tab, terms, support, play)
app.MapGet("/page/{cuid}/{kind}", (string cuid, string kind) =>
    Html("<h1>" + WebUtility.HtmlEncode(data.contents.FirstOrDefault(c => c.info.cuid == cuid)?.info.name) + "</h1><p>" + WebUtility.HtmlEncode(kind) + "</p>"));

// ---- account, avatars, shop
Api<GetAccountRequestModel>("/api/account/info", (r, ctx) =>
{
    var s = stub.Account(r.acc_id);
    return new GetAccountResponseModel
    {
        account = s.account,
        account_content_list = new List<object>(),
        achievementInfo = new AchievementInfo { coin = s.coin },
        ocean_mailauth = stub.Data(r.acc_id).mail_address != null,
        account_mailauth = s.mailauth,
        required_chat_terms_agree = stub.Data(r.acc_id).required_chat_terms_agree,
    };
});
Api<UpdateAccountRequestModel>("/api/account/update", (r, ctx) =>
{
    var s = stub.Account(r.acc_id);
    foreach (var item in r.update_list)
    {
        var value = item.value ?? "";
        switch (item.update_type)
        {
            case AccountUpdateType.name:
                if (value.Length < AccountDefine.NameMinLength || value.Length > AccountDefine.NameMaxLength)
                {
                    throw new ApiError(ErrorCode.AccountNameOverLimit);
                }
                s.account.name = value;
                break;
            case AccountUpdateType.comment:
                if (value.Length > AccountDefine.CommentMaxLength)
                {
                    throw new ApiError(ErrorCode.AccountCommentOverLimit);
                }
                s.account.comment = value;
                break;
            case AccountUpdateType.avatar_id:
                s.account.avatar_id = value;
                break;
            case AccountUpdateType.disclosure_scope:
                s.account.disclosure_scope = Enum.Parse<DisclosureScope>(value);
                break;
            case AccountUpdateType.community_state_disclosure:
                s.account.community_state_disclosure = Enum.Parse<CommunityState>(value);
                break;
            case AccountUpdateType.mailauth:
                s.mailauth = bool.Parse(value);
                break;
        }
        stub.profile_edits.Add(new { r.acc_id, update_type = item.update_type.ToString(), item.value });
    }
    return null;
});
Api<GetUserAvatarListRequestModel>("/api/avatar/list", (r, ctx) =>
{
    stub.Data(r.acc_id);
    return new GetUserAvatarListResponseModel { avatar_list = data.avatars };
});
Api<GetShopItemsRequestModel>("/api/shop/get_items", (r, ctx) =>
{
    var s = stub.Account(r.acc_id);
    // 使用中 = 所持していてそのアバターを使っている
    return new
    {
        shopInfo = new
        {
            items = data.shop_items.Select(i => new
            {
                i.item_id,
                isOwn = s.owned_items.Contains(i.item_id),
                isUse = s.owned_items.Contains(i.item_id) && s.account.avatar_id == i.avatar_id,
                i.avatar_id,
                i.cost,
            }),
        },
    };
});
Api<ExchangeShopItemRequestModel>("/api/shop/exchange_item", (r, ctx) =>
{
    var s = stub.Account(r.acc_id);
    var item = data.shop_items.FirstOrDefault(i => i.item_id == r.item_id);
    // 存在しない・所持済み・コイン不足
    if (item == null || s.owned_items.Contains(item.item_id) || s.coin < item.cost)
    {
        throw new ApiError(ErrorCode.Error);
    }
    s.coin -= item.cost;
    s.owned_items.Add(item.item_id);
    return new ExchangeShopItemResponseModel { item_id = item.item_id, coin = s.coin };
});

// ---- sign-out, errors, version
Api<ServerLogoutRequestModel>("/api/logout/url", (r, ctx) =>
{
    stub.Data(r.acc_id);
    var token = NewToken();
    stub.logout_tokens[token] = r.acc_id;
    return new ServerLogoutResponseModel
    {
        access_url = Base(ctx) + "/signout?token=" + token + "&redirect_uri=" + Uri.EscapeDataString(Base(ctx) + "/signout/done"),
    };
});
app.MapGet("/signout", (string token) => Html("<form action=\"/signout/submit\"><input type=\"hidden\" name=\"token\" value=\""
    + WebUtility.HtmlEncode(token) + "\"><button>Sign out</button></form>"));
app.MapGet("/signout/submit", (HttpContext ctx, string token) =>
{
    lock (stub)
    {
        if (!stub.logout_tokens.Remove(token, out var accId))
        {
            return Results.BadRequest();
        }
        foreach (var t in stub.login_tokens.Where(t => t.Value == accId).ToList())
        {
            stub.login_tokens.Remove(t.Key);
        }
        stub.signed_out.Add(accId);
    }
    return Results.Redirect(Base(ctx) + "/signout/done");
});
app.MapGet("/signout/done", () => Html("<p>Signed out.</p>"));
Api<JObject>("/api/error/stacktrace", (r, ctx) =>
{
    stub.stack_traces.Add(r);
    return null;
});
app.MapGet("/api/app/version", (HttpContext ctx) =>
    Json(ctx, new AppVersionInfo { version = stub.app_version?.version ?? data.launcher.version, sha256 = stub.app_version?.sha256 ?? downloadSha256, url = stub.app_version?.url ?? Base(ctx) + "/download/launcher" }));
app.MapGet("/download/launcher", () => Results.Bytes(download, "application/octet-stream"));

// ---- hub and control URLs (tests)
app.MapHub<GeneralHub>("/hub/general");
app.MapGet("/stub/state", (HttpContext ctx) =>
{
    lock (stub)
    {
        return Json(ctx, stub);
    }
});
app.MapPost("/stub/maintenance", async (HttpContext ctx, IHubContext<GeneralHub> hub) =>
{
    var r = await Body<MaintenancePush>(ctx);
    lock (stub)
    {
        stub.hub_pushes.Add(r);
    }
    await hub.Clients.All.SendAsync(GeneralHub.ReceiveMaintenance, r.type, r.on);
    return Results.Ok();
});
app.MapPost("/stub/api-maintenance", async (HttpContext ctx) =>
{
    var r = await Body<JObject>(ctx);
    lock (stub)
    {
        if (r["cuid"] != null)
        {
            // そのコンテンツだけ: content login/url と generate_ocean_authcode が is_maintenance を返す
            stub.Content((string)r["cuid"]).maintenance = (bool?)r["on"] == true;
        }
        else
        {
            stub.api_maintenance = (bool?)r["on"] == true ? new MaintenanceInfo { Title = (string)r["title"], Message = (string)r["message"] } : null;
        }
    }
    return Results.Ok();
});
// The next answer of an API is an error: {"api": "/api/...", "error_code": name, "status": 400}
app.MapPost("/stub/error", async (HttpContext ctx) =>
{
    var r = await Body<JObject>(ctx);
    lock (stub)
    {
        stub.next_errors[(string)r["api"]] = r;
    }
    return Results.Ok();
});
// Served launcher version, SHA-256 and download URL instead of data.json's and the download's: {"version", "sha256", "url"}
app.MapPost("/stub/app-version", async (HttpContext ctx) =>
{
    stub.app_version = await Body<AppVersionInfo>(ctx);
    return Results.Ok();
});
app.MapPost("/stub/authcode-expire", async (HttpContext ctx) =>
{
    var r = await Body<JObject>(ctx);
    lock (stub)
    {
        if (!stub.auth_codes.TryGetValue((string)r["acc_id"] ?? "", out var c))
        {
            return Results.NotFound();
        }
        c.expired = true;
    }
    return Results.Ok();
});

app.Run();

class Data
{
    public string cache_clear_date { get; set; }
    public LauncherVersion launcher { get; set; }
    public int max_auth_code_failures { get; set; }
    public List<DataAccount> accounts { get; set; }
    public List<DataContent> contents { get; set; }
    public List<JObject> avatars { get; set; }
    public List<DataShopItem> shop_items { get; set; }
}

class LauncherVersion
{
    public string version { get; set; }
    public string release_date { get; set; }
}

/// <summary>An account: its profile (AccountInfo fields) and how it signs in.</summary>
class DataAccount : AccountInfo
{
    public int coin { get; set; }
    public string mail_address { get; set; }
    /// <summary>Two-step code sent at sign-in; set = the account needs one.</summary>
    public string auth_code { get; set; }
    public bool send_mail_failed { get; set; }
    public string penalty_date { get; set; }
    public bool suspended_indefinitely { get; set; }
    /// <summary>The chat terms are not agreed yet (agreed on the account's web page).</summary>
    public bool required_chat_terms_agree { get; set; }
}

class DataContent
{
    public ContentInfo info { get; set; }
    public bool browser { get; set; }
    public bool maintenance { get; set; }
    public string background_url { get; set; }
    public string background_color { get; set; }
    public List<ContentTabResponseModel.TabInfo> tabs { get; set; }
}

class DataShopItem
{
    public string item_id { get; set; }
    public string avatar_id { get; set; }
    public int cost { get; set; }
}

class AccountState
{
    public AccountInfo account { get; set; }
    public int coin { get; set; }
    public bool mailauth { get; set; }
    public List<string> owned_items { get; set; } = new List<string>();
}

class AuthCode
{
    public string code { get; set; }
    public int failures { get; set; }
    public bool expired { get; set; }
}

class ContentToken
{
    public string acc_id { get; set; }
    public string cuid { get; set; }
    public string code { get; set; }
}

class MaintenancePush
{
    public MaintenanceType type { get; set; }
    public bool on { get; set; }
}

class ApiError : Exception
{
    public ErrorCode Code { get; }

    public ApiError(ErrorCode code) : base(code.ToString())
    {
        Code = code;
    }
}

/// <summary>State in memory (GET /stub/state); lock it while using it.</summary>
class Stub
{
    [JsonIgnore]
    public Data data { get; set; }
    /// <summary>token -> signed-in acc_id (null = not signed in yet)</summary>
    public Dictionary<string, string> login_tokens { get; set; } = new Dictionary<string, string>();
    public Dictionary<string, AuthCode> auth_codes { get; set; } = new Dictionary<string, AuthCode>();
    public Dictionary<string, ContentToken> content_tokens { get; set; } = new Dictionary<string, ContentToken>();
    public Dictionary<string, string> logout_tokens { get; set; } = new Dictionary<string, string>();
    public List<string> signed_out { get; set; } = new List<string>();
    public Dictionary<string, AccountState> accounts { get; set; }
    public List<object> content_codes { get; set; } = new List<object>();
    public List<object> profile_edits { get; set; } = new List<object>();
    public List<object> logs { get; set; } = new List<object>();
    public List<object> stack_traces { get; set; } = new List<object>();
    public List<object> hub_messages { get; set; } = new List<object>();
    public List<object> hub_pushes { get; set; } = new List<object>();
    /// <summary>Clients connected to the hub now</summary>
    public int hub_clients { get; set; }
    public MaintenanceInfo api_maintenance { get; set; }
    public Dictionary<string, JObject> next_errors { get; set; } = new Dictionary<string, JObject>();
    public AppVersionInfo app_version { get; set; }

    public Stub(Data data)
    {
        this.data = data;
        accounts = data.accounts.ToDictionary(a => a.acc_id, a => new AccountState
        {
            account = JsonUtility.ToObj<AccountInfo>(JsonUtility.ToJson(a)),
            coin = a.coin,
            mailauth = a.auth_code != null,
        });
    }

    public DataAccount Data(string accId) => data.accounts.FirstOrDefault(a => a.acc_id == accId) ?? throw new ApiError(ErrorCode.InvalidSession);

    public AccountState Account(string accId) => accounts[Data(accId).acc_id];

    public DataContent Content(string cuid) => data.contents.FirstOrDefault(c => c.info.cuid == cuid) ?? throw new ApiError(ErrorCode.Error);

    public object Log(string api, JObject request)
    {
        logs.Add(new { api, request });
        return null;
    }
}

class GeneralHub : Hub
{
    /// <summary>Client method of the maintenance push: (MaintenanceType, bool)</summary>
    public const string ReceiveMaintenance = "ReceiveMaintenance";

    private readonly Stub _stub;

    public GeneralHub(Stub stub)
    {
        _stub = stub;
    }

    public override Task OnConnectedAsync()
    {
        lock (_stub)
        {
            _stub.hub_clients++;
        }
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        lock (_stub)
        {
            _stub.hub_clients--;
        }
        return base.OnDisconnectedAsync(exception);
    }

    public Task SendLoginState(string accId, string value) => Relay(nameof(SendLoginState), accId, value);

    public Task SendProfile(string accId, string value) => Relay(nameof(SendProfile), accId, value);

    public Task SendLoginStateSettings(string accId, string value) => Relay(nameof(SendLoginStateSettings), accId, value);

    // 記録して他のクライアントに中継
    private Task Relay(string method, string accId, string value)
    {
        lock (_stub)
        {
            _stub.hub_messages.Add(new { method, acc_id = accId, value });
        }
        return Clients.Others.SendAsync(method, accId, value);
    }
}
