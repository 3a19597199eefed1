/*
 * Request that inherits launcher_action, which the caller sets, and adds the account id acc_id.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class LoginRequestModel : LauncherActionBaseModel
    {
        public string acc_id { get; set; }
    }
}
