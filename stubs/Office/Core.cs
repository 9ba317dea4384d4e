// Stand-in for Microsoft Office's shared interop types (Microsoft.Office.Core, assembly Office):
// Office is a host program that is not on this platform. Only the values DocumentToImage (001)
// passes.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse,
        msoTrue
    }

    public enum MsoEncoding
    {
        msoEncodingUTF8
    }
}
