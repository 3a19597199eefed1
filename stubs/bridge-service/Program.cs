// Stand-in for the bridge service: the local background service that installs and starts contents
// (a separate program, not on these machines). Used to run and test the launcher.
// Serves the launcher's named pipe (AppSettings__BridgePipeName, framing: Ocean.Commons.NamedPipe.PipeMessage),
// answers each request from its state file ($BRIDGE_STATE, default <temp>/bridge-service/state.json) and
// contents.json, "installs" a content as <install_location>/<install_dir_name> with an executable start.sh,
// and pushes BsActions to the launcher. Control port ($BRIDGE_CONTROL_URL, default http://127.0.0.1:5200):
// GET /state, POST /push {action, message}, POST /update-launcher {contents}, POST /maintenance {on[, cuid]}.
using System.IO.Pipes;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Ocean.Commons.Defines;
using Ocean.Commons.NamedPipe;
using Ocean.Commons.NamedPipe.Models;

namespace BridgeService
{
    public class ContentInfo
    {
        public string name { get; set; }
        public string install_dir_name { get; set; }
        // true: install/uninstall need a command the launcher runs (InstallCommandError / UnInstallCommandError)
        public bool commands { get; set; }
    }

    public class Content
    {
        public string install_location { get; set; } = "";
        public bool installed { get; set; }
        public ContentState content_state { get; set; }
        public bool interrupted { get; set; }
        public bool maintenance { get; set; }
        public bool checking { get; set; }
        public bool install_command_done { get; set; }
        public bool shortcut { get; set; }
        public string code { get; set; }
        public string start_params { get; set; }
    }

    public class State
    {
        public string acc_id { get; set; }
        public LauncherAction? last_action { get; set; }
        public bool maintenance { get; set; }
        // "pc" or acc_id -> target_name[:cuid or target_key] -> target_value
        public Dictionary<string, Dictionary<string, string>> settings { get; set; } = new();
        public Dictionary<string, Content> contents { get; set; } = new();
    }

    public static class Program
    {
        private const int Step = 1000;
        private static readonly JsonSerializerSettings FileJson = new() { Formatting = Formatting.Indented, Converters = { new StringEnumConverter() } };
        private static readonly string StatePath = Env("BRIDGE_STATE", Path.Combine(Path.GetTempPath(), "bridge-service", "state.json"));
        // ダウンロードしたもの(DeleteCacheRequestModel で消す)
        private static readonly string CacheDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(StatePath)), "cache");
        private static readonly Dictionary<string, ContentInfo> Infos = JsonConvert.DeserializeObject<Dictionary<string, ContentInfo>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "contents.json")));
        private static readonly List<Stream> Listeners = new();
        private static readonly Dictionary<string, CancellationTokenSource> Operations = new();
        private static readonly object Lock = new();
        private static State state = new();

        public static void Main()
        {
            if (File.Exists(StatePath))
            {
                state = JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath));
                // 停止で途切れた作業: インストールは中断扱い
                foreach (var c in state.contents.Values)
                {
                    c.interrupted |= c.content_state == ContentState.InstallDownloading || c.content_state == ContentState.Installing;
                    c.content_state = ContentState.None;
                    c.checking = false;
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StatePath)));
            Save();
            Task.Run(Control);
            var pipeName = Env("AppSettings__BridgePipeName", "OceanBridgeService");
            Console.WriteLine("bridge-service: pipe " + pipeName + ", state " + StatePath);
            while (true)
            {
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipe.WaitForConnection();
                Task.Run(() => Serve(pipe));
            }
        }

        private static string Env(string name, string value) => Environment.GetEnvironmentVariable(name) ?? value;

        private static async Task Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    var reader = new StreamReader(pipe);
                    var request = await PipeMessage.ReadAsync(reader);
                    if (request?.type == PipeMessage.Listen)
                    {
                        // 通知用の接続: 切れるまで保持
                        lock (Listeners) Listeners.Add(pipe);
                        await PipeMessage.ReadAsync(reader);
                        lock (Listeners) Listeners.Remove(pipe);
                    }
                    else if (request != null)
                    {
                        Console.WriteLine("request " + (request.launcher_action?.ToString() ?? request.type) + " " + request.data);
                        Handle(request).Write(pipe);
                        if (request.launcher_action == LauncherAction.StopService && !state.maintenance)
                        {
                            Environment.Exit(0);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("pipe error " + e.Message);
                }
            }
        }

        private static PipeMessage Handle(PipeMessage request)
        {
            lock (Lock)
            {
                if (state.maintenance)
                {
                    return new PipeMessage { error = BsErrorCode.Maintenance };
                }
                try
                {
                    var response = Answer(request.launcher_action?.ToString() ?? request.type, request.data);
                    Save();
                    return new PipeMessage { data = JsonConvert.SerializeObject(response ?? new LauncherActionResponseModel()) };
                }
                catch (Exception e)
                {
                    Console.WriteLine("error " + e.Message);
                    return new PipeMessage { error = BsErrorCode.Error };
                }
            }
        }

        private static object Answer(string name, string data)
        {
            T Data<T>() => JsonConvert.DeserializeObject<T>(data);
            switch (name)
            {
                case "Login":
                    state.acc_id = Data<LoginRequestModel>().acc_id;
                    state.last_action = LauncherAction.Login;
                    return null;
                case "Logout":
                    state.acc_id = null;
                    state.last_action = LauncherAction.Logout;
                    return null;
                case "Quit":
                case "StopService":
                    state.last_action = Enum.Parse<LauncherAction>(name);
                    return null;
                case "LauncherUpdate":
                    LauncherUpdate(Data<LauncherUpdateRequestModel>());
                    return null;
                case nameof(GetSettingsRequestModel):
                    return new GetSettingsResultModel
                    {
                        options = Infos.Keys.Union(state.contents.Keys).Select(cuid => new InstallationInfo
                        {
                            cuid = cuid,
                            content_name = Info(cuid).name,
                            install_location = Peek(cuid).install_location,
                            install_dir_name = Info(cuid).install_dir_name,
                            installed = Peek(cuid).installed,
                        }).ToList()
                    };
                case nameof(UpdateSettingRequestModel):
                    var update = Data<UpdateSettingRequestModel>();
                    foreach (var item in update.update_list)
                    {
                        if (item.target_name == "install_location" && item.cuid != null)
                        {
                            Relocate(item.cuid, item.target_value);
                        }
                        else
                        {
                            var bucket = item.cuid == null ? "pc" : update.acc_id ?? "pc";
                            var key = item.cuid ?? item.target_key;
                            if (!state.settings.ContainsKey(bucket))
                            {
                                state.settings[bucket] = new Dictionary<string, string>();
                            }
                            state.settings[bucket][item.target_name + (key == null ? "" : ":" + key)] = item.target_value;
                        }
                        Push(BsAction.NotifyUpdateTotalSetting, new NotifyUpdateTotalSettingModel { cuid = item.cuid });
                    }
                    return null;
                case nameof(ServiceStateRequestModel):
                    var serviceState = ServiceState.Idle;
                    if (state.contents.Keys.Any(Running))
                    {
                        serviceState = ServiceState.Executing;
                    }
                    else if (state.contents.Values.Any(c => c.checking))
                    {
                        serviceState = ServiceState.AccountChecking;
                    }
                    else if (state.contents.Values.Any(c => c.content_state != ContentState.None))
                    {
                        serviceState = ServiceState.InstallingUpdating;
                    }
                    return new ServiceStateResultModel { serviceState = serviceState };
                case nameof(ContentLoginCcompletedRequestModel):
                    ContentLogin(Data<ContentLoginCcompletedRequestModel>());
                    return null;
                case nameof(ContentInstallRequestModel):
                    Install(Data<ContentInstallRequestModel>());
                    return null;
                case nameof(ContentUninstallRequestModel):
                    var uninstall = Data<ContentUninstallRequestModel>();
                    if (Info(uninstall.cuid).commands && Get(uninstall.cuid).installed && !uninstall.isUninstallCommandCompleted)
                    {
                        Push(BsAction.UnInstallCommandError, Command(uninstall.cuid, "uninstall_command.sh", false));
                        return null;
                    }
                    var folder = Folder(uninstall.cuid);
                    Run(uninstall.cuid, new[] { ContentState.UnInstalling }, c =>
                    {
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }
                        state.contents[uninstall.cuid] = new Content { maintenance = c.maintenance };
                    });
                    return null;
                case nameof(ContentUpdateRequestModel):
                    var updateCuid = Installed(Data<ContentUpdateRequestModel>().cuid);
                    Run(updateCuid, new[] { ContentState.UpdateDownloading, ContentState.Updating }, c => WriteScripts(updateCuid));
                    return null;
                case nameof(ContentCheckRequestModel):
                    var checkCuid = Installed(Data<ContentCheckRequestModel>().cuid);
                    Run(checkCuid, new[] { ContentState.Checking }, c => WriteScripts(checkCuid));
                    return null;
                case nameof(ContentChangePauseRequestModel):
                    var pauseCuid = Data<ContentChangePauseRequestModel>().cuid;
                    if (Operations.Remove(pauseCuid, out var operation))
                    {
                        // 作業を止めて元の状態に戻す(インストールは中断扱い)
                        operation.Cancel();
                        var paused = Get(pauseCuid);
                        paused.interrupted |= paused.content_state == ContentState.InstallDownloading || paused.content_state == ContentState.Installing;
                        paused.content_state = ContentState.None;
                        Push(BsAction.NotifyUpdateTotalSetting, new NotifyUpdateTotalSettingModel { cuid = pauseCuid });
                    }
                    return null;
                case nameof(CreateShortcutsRequestModel):
                    Get(Installed(Data<CreateShortcutsRequestModel>().cuid)).shortcut = true;
                    return null;
                case nameof(DeleteCacheRequestModel):
                    if (Directory.Exists(CacheDir))
                    {
                        Directory.Delete(CacheDir, true);
                    }
                    return null;
                case nameof(ContactInterruptRequestModel):
                    return new ContactInterruptResponseModel { isInterruptInfo = Peek(Data<ContactInterruptRequestModel>().cuid).interrupted };
                case nameof(ContentStateRequestModel):
                    var stateCuid = Data<ContentStateRequestModel>().cuid;
                    var content = Peek(stateCuid);
                    var contentState = content.maintenance ? ContentState.Maintenance : content.content_state;
                    return new ContentStateResultModel
                    {
                        cuid = stateCuid,
                        content_state = contentState,
                        caption = contentState == ContentState.None ? "" : contentState.ToString(),
                    };
                case nameof(GetContentInstallInfoRequestModel):
                    var infoCuid = Data<GetContentInstallInfoRequestModel>().cuid;
                    var result = new GetContentInstallInfoResultModel { cuid = infoCuid, install_dir_name = Info(infoCuid).install_dir_name };
                    Push(BsAction.SetInstallDirectory, result);
                    return result;
                case nameof(ContentPlayRequestModel):
                    var play = Data<ContentPlayRequestModel>();
                    Start(play.cuid, play.isFromShortcut);
                    return null;
            }
            throw new InvalidOperationException("unknown request " + name);
        }

        private static ContentInfo Info(string cuid) => Infos.GetValueOrDefault(cuid) ?? new ContentInfo { name = cuid, install_dir_name = cuid };

        private static Content Peek(string cuid) => state.contents.GetValueOrDefault(cuid) ?? new Content();

        private static Content Get(string cuid)
        {
            if (!state.contents.ContainsKey(cuid))
            {
                state.contents[cuid] = new Content();
            }
            return state.contents[cuid];
        }

        private static string Installed(string cuid) => Peek(cuid).installed ? cuid : throw new InvalidOperationException("not installed " + cuid);

        private static string Folder(string cuid) => Path.Combine(Peek(cuid).install_location, Info(cuid).install_dir_name);

        private static bool Running(string cuid)
        {
            // start.sh が書いた pid のプロセスが生きていれば実行中
            var started = Path.Combine(Folder(cuid), "started");
            return File.Exists(started) && Directory.Exists("/proc/" + File.ReadAllText(started).Split(' ')[0]);
        }

        private static void Install(ContentInstallRequestModel model)
        {
            var c = Get(model.cuid);
            if (model.resumption ? !c.interrupted : c.installed || string.IsNullOrWhiteSpace(model.install_dir))
            {
                throw new InvalidOperationException("cannot install " + model.cuid);
            }
            if (!model.resumption)
            {
                c.install_location = model.install_dir;
            }
            // "interrupt" を含むフォルダへのインストールは途中で止まる(再開で完了)
            var interrupt = !model.resumption && Folder(model.cuid).Contains("interrupt");
            Run(model.cuid, interrupt ? new[] { ContentState.InstallDownloading } : new[] { ContentState.InstallDownloading, ContentState.Installing }, c =>
            {
                Directory.CreateDirectory(Folder(model.cuid));
                c.interrupted = interrupt;
                if (!interrupt)
                {
                    WriteScripts(model.cuid);
                    c.installed = true;
                }
            });
        }

        private static void Relocate(string cuid, string location)
        {
            var c = Get(Installed(cuid));
            var from = Folder(cuid);
            Directory.CreateDirectory(location);
            Directory.Move(from, Path.Combine(location, Info(cuid).install_dir_name));
            c.install_location = location;
        }

        private static void ContentLogin(ContentLoginCcompletedRequestModel model)
        {
            var c = Get(model.cuid);
            c.code = model.code;
            c.start_params = model.start_params;
            c.install_command_done |= model.isInstallCommandCcompleted;
            c.checking = true;
            // アカウント確認の後に起動
            Task.Run(async () =>
            {
                await Task.Delay(Step);
                lock (Lock)
                {
                    c.checking = false;
                    Save();
                    if (Info(model.cuid).commands && c.installed && !c.install_command_done)
                    {
                        Push(BsAction.InstallCommandError, Command(model.cuid, "install_command.sh", false));
                    }
                    else
                    {
                        Start(model.cuid, false);
                    }
                }
            });
        }

        private static void Start(string cuid, bool isFromShortcut)
        {
            if (!File.Exists(Path.Combine(Folder(cuid), "start.sh")) || !Peek(cuid).installed)
            {
                Push(BsAction.Message, "e_content_operetion_error_PlayNotFound");
                return;
            }
            Push(BsAction.AppStart, Command(cuid, "start.sh", isFromShortcut));
        }

        private static ContentsOperationErrorRequestModel Command(string cuid, string script, bool isFromShortcut)
        {
            var c = Peek(cuid);
            return new ContentsOperationErrorRequestModel
            {
                cuid = cuid,
                isFromShortcut = isFromShortcut,
                sendData = JsonConvert.SerializeObject(new SendAppStartRequest
                {
                    exePath = Path.Combine(Folder(cuid), script),
                    arguments = c.code == null ? "" : ("--code " + c.code + " " + c.start_params).Trim(),
                }),
            };
        }

        private static void LauncherUpdate(LauncherUpdateRequestModel model)
        {
            if (model.isLauncherUpdate)
            {
                // LauncherUpdateController がダウンロードした starter (起動はランチャー側)
                var dir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src/Launcher"));
                var starter = Path.Combine(dir, AppDefine.StarterAppName);
                starter = Env("LAUNCHER_STARTER", File.Exists(starter) ? starter : dir + "\\" + AppDefine.StarterAppName);
                if (File.Exists(starter))
                {
                    // ダウンロードしたままでは実行できない(Windows の exe と同じく実行できるようにする)
                    File.SetUnixFileMode(starter, File.GetUnixFileMode(starter) | UnixFileMode.UserExecute);
                }
                Push(BsAction.SelfLauncherUpdate, new SendAppStartRequest { exePath = starter, arguments = string.Join(",", model.contents ?? new List<string>()) });
            }
            else if (model.isForceUpdate)
            {
                var updated = (model.contents ?? new List<string>()).Where(cuid => Peek(cuid).installed).ToList();
                updated.ForEach(WriteScripts);
                Push(BsAction.ForceUpdateFinish, "updated: " + string.Join(",", updated));
            }
        }

        // 状態を steps の順に進め、最後に done を実行して通知する(ContentChangePause で中止)
        private static void Run(string cuid, ContentState[] steps, Action<Content> done)
        {
            var c = Get(cuid);
            if (c.content_state != ContentState.None)
            {
                throw new InvalidOperationException("busy " + cuid);
            }
            var cancel = new CancellationTokenSource();
            Operations[cuid] = cancel;
            c.content_state = steps[0];
            Task.Run(async () =>
            {
                foreach (var step in steps)
                {
                    lock (Lock)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        c.content_state = step;
                        Save();
                    }
                    await Task.Delay(Step);
                }
                lock (Lock)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    Operations.Remove(cuid);
                    c.content_state = ContentState.None;
                    try
                    {
                        done(c);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error " + e.Message);
                        Push(BsAction.Message, "e_content_operetion_error_FailedRequest");
                    }
                    Save();
                    Push(BsAction.NotifyUpdateTotalSetting, new NotifyUpdateTotalSettingModel { cuid = cuid });
                }
            });
        }

        private static void WriteScripts(string cuid)
        {
            var folder = Folder(cuid);
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(CacheDir);
            File.WriteAllText(Path.Combine(CacheDir, cuid), DateTime.Now.ToString("o"));
            // 実行されると pid と引数を横のファイルに書く。start.sh はしばらく動き続ける(実行中)
            Script(Path.Combine(folder, "start.sh"), "started", "exec sleep 5\n");
            if (Info(cuid).commands)
            {
                Script(Path.Combine(folder, "install_command.sh"), "install_command_done", "");
                Script(Path.Combine(folder, "uninstall_command.sh"), "uninstall_command_done", "");
            }
        }

        private static void Script(string path, string marker, string rest)
        {
            File.WriteAllText(path, "#!/bin/sh\necho \"$$ $*\" > \"$(dirname \"$0\")/" + marker + "\"\n" + rest);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute | UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        }

        private static void Save() => File.WriteAllText(StatePath, JsonConvert.SerializeObject(state, FileJson));

        private static int Push(BsAction action, object message)
        {
            return Push(new PipeMessage { action = action, message = message as string ?? JsonConvert.SerializeObject(message) });
        }

        private static int Push(PipeMessage push)
        {
            Console.WriteLine("push " + (push.action?.ToString() ?? push.type) + " " + push.message);
            lock (Listeners)
            {
                foreach (var listener in Listeners.ToList())
                {
                    try
                    {
                        push.Write(listener);
                    }
                    catch (Exception)
                    {
                        Listeners.Remove(listener);
                    }
                }
                return Listeners.Count;
            }
        }

        private static async Task Control()
        {
            var http = new HttpListener();
            http.Prefixes.Add(Env("BRIDGE_CONTROL_URL", "http://127.0.0.1:5200").TrimEnd('/') + "/");
            http.Start();
            while (true)
            {
                var context = await http.GetContextAsync();
                object answer;
                try
                {
                    var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                    var body = JObject.Parse(text == "" ? "{}" : text);
                    switch (context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath)
                    {
                        case "GET /state":
                            lock (Lock)
                            {
                                var json = JObject.FromObject(state, JsonSerializer.Create(FileJson));
                                json["listeners"] = Listeners.Count;
                                answer = json;
                            }
                            break;
                        case "POST /push":
                            answer = new { sent = Push(new PipeMessage { action = Enum.Parse<BsAction>((string)body["action"]), message = (string)body["message"] }) };
                            break;
                        case "POST /update-launcher":
                            answer = new { sent = Push(new PipeMessage { type = PipeMessage.UpdateLauncher, message = (string)body["contents"] }) };
                            break;
                        case "POST /maintenance":
                            lock (Lock)
                            {
                                var cuid = (string)body["cuid"];
                                if (cuid == null)
                                {
                                    state.maintenance = (bool)body["on"];
                                }
                                else
                                {
                                    Get(cuid).maintenance = (bool)body["on"];
                                }
                                Save();
                            }
                            answer = new { maintenance = (bool)body["on"] };
                            break;
                        default:
                            context.Response.StatusCode = 404;
                            answer = new { error = "not found" };
                            break;
                    }
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 400;
                    answer = new { error = e.Message };
                }
                var bytes = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer, Formatting.Indented));
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }
}
