/*
 * View data of the install page, built on BaseLayoutModel: the content's title, colors, image,
 * default language, shortcut choice and install folder.
 */
using System;
using System.IO;
using Ocean.Commons.Defines;

namespace Ocean.Launcher.ViewModels
{
    public class InstallIndexModel : BaseLayoutModel
    {
        public string cuid { get; set; }
        public string game_title { get; set; }
        public LanguageDefine default_language { get; set; }
        public string image_url { get; set; }
        public string background_color { get; set; }
        public string font_color { get; set; }
        public string headerClass { get; set; }
        public bool isModal { get; set; }
        public bool create_shortcut { get; set; }
        public string install_dir { get; set; }

        /// <summary>
        /// Folder offered for a new install: OceanGames in the user's home folder.
        /// </summary>
        public string GetDefaultInstallDir()
        {
            // Path.Combine joins the home folder with OceanGames, so a home folder /home/u gives
            // /home/u/OceanGames; nothing is created or checked on disk.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "OceanGames");
        }
    }
}
