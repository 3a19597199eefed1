/*
 * Account data reply with the profile, launcher id, achievements, a chat terms flag and mail-auth
 * flags.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class GetAccountResponseModel
    {
        public AccountInfo account { get; set; }
        public string launcher_id { get; set; }
        /// <summary>
        /// Untyped object fields keep their JSON as received, so code that reads them must handle
        /// its shape.
        /// </summary>
        public object account_content_list { get; set; }
        public object progress_message { get; set; }
        public AchievementInfo achievementInfo { get; set; }
        public bool required_chat_terms_agree { get; set; }
        public object unique_config { get; set; }
        public bool ocean_mailauth { get; set; }
        public bool account_mailauth { get; set; }
    }
}
