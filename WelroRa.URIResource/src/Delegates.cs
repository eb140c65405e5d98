using System.Net;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 字典项构造委托
    /// </summary>
    public delegate object DictionaryItemBuilder();

    /// <summary>
    /// HttpWebRequest 回调委托
    /// </summary>
    public delegate void HttpWebRequestCallBack(HttpWebRequest request);
}
