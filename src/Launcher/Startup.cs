/*
 * Configures the launcher's ASP.NET Core host and, when it runs inside Electron, its desktop
 * start-up. ConfigureServices registers MVC, localization and the helpers as singletons, with
 * several interfaces resolving to one shared concrete instance. Configure builds the routing
 * pipeline, then starts ElectronStartup in the background, which connects bridge-service callbacks
 * to AppHelper, records the tray start switch, stores the tray setup and opens the first login
 * window.
 */
using System;
using System.Threading.Tasks;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Launcher.Libraries.Client;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Models;

namespace Launcher
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddLocalization();
            services.AddControllersWithViews();

            // ヘルパーは全て１インスタンス
            services.AddSingleton<UserSettingDataHelper>();
            // Both interfaces resolve the concrete singleton, so they share one object and its
            // state. Registering them as AddSingleton<I, T> would create separate instances.
            services.AddSingleton<IUserSettingDataHelper>(s => s.GetRequiredService<UserSettingDataHelper>());
            services.AddSingleton<ILoginUserDataHelper>(s => s.GetRequiredService<UserSettingDataHelper>());
            services.AddSingleton<WindowControlHelper>();
            // The same pattern applies here: the interface and the concrete WindowControlHelper,
            // which ElectronStartup requests directly, are one instance.
            services.AddSingleton<IWindowControlHelper>(s => s.GetRequiredService<WindowControlHelper>());
            services.AddSingleton<IProtocolRequester, ProtocolRequester>();
            services.AddSingleton<BridgeServiceCommunicator>();
            // This is also shared, so the Connect call in ElectronStartup prepares the same
            // communicator that interface consumers receive.
            services.AddSingleton<IBridgeServiceCommunicator>(s => s.GetRequiredService<BridgeServiceCommunicator>());
            services.AddSingleton<ISignalControlHelper, SignalControlHelper>();
            services.AddSingleton<ISocialDataHelper, SocialDataHelper>();
            services.AddSingleton<IAppHelper, AppHelper>();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseExceptionHandler("/Error");
            app.UseStaticFiles();
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                // With the defaults, "/" goes to Home/Index, and "/Terms/Content?cuid=x" reaches
                // TermsController.ContentTerms through its ActionName.
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller=Home}/{action=Index}/{id?}");
            });

            if (HybridSupport.IsElectronActive)
            {
                // Runs on the thread pool without being awaited, so Configure returns and the host
                // starts. Any failure is caught and logged inside ElectronStartup.
                Task.Run(() => ElectronStartup(app.ApplicationServices));
            }
        }

        private async Task ElectronStartup(IServiceProvider services)
        {
            var logger = services.GetRequiredService<ILogger<Startup>>();
            try
            {
                // AppHelperの生成(BeforeQuitの登録)
                var appHelper = services.GetRequiredService<IAppHelper>();
                // Resolved as the concrete type because MainWindowClosed is assigned through this
                // reference below.
                var windowControlHelper = services.GetRequiredService<WindowControlHelper>();
                var userSettingDataHelper = services.GetRequiredService<IUserSettingDataHelper>();

                // BridgeServiceからの通知
                services.GetRequiredService<BridgeServiceCommunicator>().Connect(appHelper.BridgeServiceAction, appHelper.BridgeServiceDisconnected, appHelper.SendUpdateLauncher);

                // Awaits whether the process was started with the tray start switch and passes
                // that flag to AppHelper.
                appHelper.SetIsStartupTray(await Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.StartupTray));
                // Only stores the tray setup and does not run it here, so the tray and the
                // MainWindowClosed hook appear only when AppHelper invokes the callback.
                appHelper.SetStartupTray(() =>
                {
                    Electron.Tray.Show("wwwroot/favicon.ico", new MenuItem[]
                    {
                        new MenuItem
                        {
                            Label = "Show",
                            Click = async () =>
                            {
                                // Shows an existing main window first. Otherwise a stored account
                                // id opens a new main window, and otherwise a login window opens
                                // unless one already exists.
                                var main = windowControlHelper.GetWindow(WindowType.Main);
                                if (main != null)
                                {
                                    main.Show();
                                }
                                else if (userSettingDataHelper.GetAccId() != null)
                                {
                                    await windowControlHelper.CreateMainWindow();
                                }
                                else if (!windowControlHelper.ExistWindow(WindowType.Login))
                                {
                                    await windowControlHelper.CreateLoginWindow();
                                }
                            }
                        },
                        new MenuItem { Label = "Quit", Click = async () => await appHelper.QuitApp() },
                    });
                    // メインウィンドウを閉じたらタスクトレイに格納
                    windowControlHelper.MainWindowClosed = appHelper.HideApp;
                });

                // 最初のウィンドウ
                await windowControlHelper.CreateLoginWindow("/Init/Index");
            }
            catch (Exception e)
            {
                // Any start-up failure ends here, so the first window may not open, and no
                // exception escapes the background task.
                logger.LogError(e, "[ElectronStartup Error]");
            }
        }
    }
}
