/*
 * Common profile fields: account id, name, source URL, avatar id, friend code and comment.
 * AccountInfo extends it.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class BaseAccount
    {
        public string acc_id { get; set; }
        public string name { get; set; }
        public string source_url { get; set; }
        public string avatar_id { get; set; }
        public string friend_code { get; set; }
        public string comment { get; set; }
    }
}
