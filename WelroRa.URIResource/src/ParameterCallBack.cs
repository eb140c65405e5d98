/*
 * Declares a void callback that is handed one IUriResource instance.
 */
namespace WelroRa.URIResource {
    public delegate void ParameterCallBack(IUriResource res);
}
