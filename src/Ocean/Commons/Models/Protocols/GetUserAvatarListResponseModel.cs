/*
 * Avatar list reply, kept as untyped JSON.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class GetUserAvatarListResponseModel
    {
        public object avatar_list { get; set; }
    }
}
