/*
 * Request type that adds nothing to its base, so the caller must set launcher_action.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class LauncherActionRequestModel : LauncherActionBaseModel
    {
    }
}
