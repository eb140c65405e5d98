using System;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 资源拦截器接口
    /// </summary>
    public interface IUriResourceInterceptor
    {
        /// <summary>
        /// 资源访问前拦截事件
        /// </summary>
        /// <param name="cancelInvoke">取消资源访问</param>
        /// <param name="res">资源路径对象</param>
        void Preinvoke(IUriResource res, ref bool cancelInvoke);
        /// <summary>
        /// 资源访问后拦截事件
        /// </summary>
        /// <param name="res">资源路径对象</param>
        void Postinvoke(IUriResource res);
        /// <summary>
        /// 资源访问引发异常处理
        /// </summary>
        /// <param name="res">资源路径对象</param>
        /// <param name="ex">引发的异常对象</param>
        /// <returns>True:继续往外层抛出ex异常;False:结束抛出ex异常</returns>
        bool Exceptionhandler(IUriResource res, Exception ex);
    }
}
