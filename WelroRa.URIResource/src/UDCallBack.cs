/*
 * Declares a void callback that takes a single UD argument.
 */
namespace WelroRa.URIResource
{
    public delegate void UDCallBack(UD jdv);
}
