/*
 * Returns the content auth code together with a maintenance flag.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ContentOceanAuthcodeResponseModel
    {
        public string ocean_authcode { get; set; }
        public bool is_maintenance { get; set; }
    }
}
