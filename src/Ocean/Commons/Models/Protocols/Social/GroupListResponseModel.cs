/*
 * Group list reply, kept as untyped JSON.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class GroupListResponseModel
    {
        public object groups { get; set; }
    }
}
