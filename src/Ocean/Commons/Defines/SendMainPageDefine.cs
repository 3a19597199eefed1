/*
 * Provides main-page send codes, with None as the only value defined.
 */
namespace Ocean.Commons.Defines
{
    public enum SendMainPageDefine
    {
        None
    }
}
