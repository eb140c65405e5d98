/*
 * Loads interceptors described in a shared XML file and runs them before a resource call, after
 * it, and when it throws. LoadConfig finds the IUriResource element for a resource type, and that
 * element is passed as config into PreInvoke, PostInvoke and ExceptionHandler. PreInvoke and
 * PostInvoke run only when Matching finds a Method entry for both the verb and the stage.
 * ExceptionHandler runs with no such check. Interceptor instances are created by reflection from
 * the parent element's Type attribute, then cached per resource type. The class also implements
 * the interface with no-op members, so it can serve as a base class for interceptors.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Xml;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 资源路径拦截器加载类
    /// </summary>
    public class URIResourceInterceptor : IUriResourceInterceptor
    {
        /// <summary>
        /// 加载拦截器配置文件
        /// </summary>
        /// <param name="xmlfileName"></param>
        public static void SetInterceptorXml(string xmlfileName)
        {
            // Replaces the shared document for all callers. The interceptor cache is not cleared,
            // so interceptors already created stay in use.
            xml = new XmlDocument();
            xml.Load(xmlfileName);
        }

        /// <summary>
        /// 拦截器配置文件
        /// </summary>
        public static XmlDocument xml = null;

        /// <summary>
        /// 加载资源寻址路径的配置信息
        /// </summary>
        /// <param name="resourceTypeName">远程资源寻址路径类型名称(包含命名空间)</param>
        /// <returns></returns>
        public static XmlNode LoadConfig(string resourceTypeName)
        {
            // Until SetInterceptorXml has run, no resource has a config. The type name is placed
            // inside quotes in the XPath, matching the Type attribute exactly.
            if (xml == null) return null;
            return xml.SelectSingleNode(string.Format("//IUriResource[@Type='{0}']", resourceTypeName));
        }
        /// <summary>
        /// The cache is keyed by the resource's full type name, not by interceptor type, and every
        /// access happens under the lock.
        /// </summary>
        static object interceptorDict_Lock = new object();
        static Dictionary<string, IUriResourceInterceptor> interceptorDict = new Dictionary<string, IUriResourceInterceptor>();
        /// <summary>
        /// 加载资源拦截器
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private static IUriResourceInterceptor LoadResourceInterceptor(XmlNode config, IUriResource res)
        {
            string resType = res.GetType().FullName;

            lock (interceptorDict_Lock)
            {
                if (interceptorDict.ContainsKey(resType))
                    return interceptorDict[resType];
            }

            // The parent element's Type must be "TypeName,AssemblyName". For example,
            // "My.Audit,MyLib" splits into exactly 2 parts, while a name with a Version part
            // splits into more and throws.
            string[] typeAssembly = config.ParentNode.Attributes["Type"].InnerText.Split(',');
            if (typeAssembly.Length != 2)
                throw new Exception(string.Format("Interceptor.Xml定义的{0}类型格式错误 !", config.ParentNode.Attributes["Type"].InnerText));

            lock (interceptorDict_Lock)
            {
                Assembly assembly = Assembly.Load(typeAssembly[1]);
                // The type lookup ignores case and returns null instead of throwing, which the
                // next check turns into an exception.
                Type interceptorType = assembly.GetType(typeAssembly[0], false, true);
                if (interceptorType == null)
                    throw new Exception(string.Format("Interceptor.Xml定义的{0},{1}类型不存在 !", typeAssembly[0], typeAssembly[1]));

                IUriResourceInterceptor result = Activator.CreateInstance(interceptorType) as IUriResourceInterceptor;
                // Adds the new instance only if the type is still absent, so a concurrent caller
                // that stored one first is not overwritten.
                if (!interceptorDict.ContainsKey(resType))
                    interceptorDict.Add(resType, result);

                return result;
            }
        }
        /// <summary>
        /// 验证配置信息
        /// </summary>
        /// <param name="config"></param>
        /// <param name="res"></param>
        /// <param name="methodName"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        private static bool Matching(XmlNode config, IUriResource res, string methodName, string point)
        {
            XmlNode obj = config;
            // Resources whose path has a Guidstring are checked against the Method entries under
            // the Object child; all others use the Method entries directly under config.
            if (res.Path.Guidstring.Length > 0)
                obj = config.SelectSingleNode("Object");

            foreach (XmlNode item in obj.ChildNodes)
            {
                if (item.Name.Equals("Method", StringComparison.OrdinalIgnoreCase))
                {
                    bool MethodNameSet = false, PointSet = false;
                    if (item.Attributes["Name"].InnerText.Equals(methodName, StringComparison.OrdinalIgnoreCase) || item.Attributes["Name"].InnerText.Equals("*"))
                        MethodNameSet = true;
                    // Point matches "*" or any substring, ignoring case. For example,
                    // Point="Preinovke,Postinvoke" matches both stages.
                    if (item.Attributes["Point"].InnerText.Equals("*") || item.Attributes["Point"].InnerText.ToLower().IndexOf(point.ToLower()) >= 0)
                        PointSet = true;
                    // Name and point must both match on the same Method element.
                    if (MethodNameSet && PointSet)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 资源路径调用前拦截
        /// </summary>
        /// <param name="config"></param>
        /// <param name="res"></param>
        /// <param name="methodName"></param>
        /// <param name="cancelInvoke"></param>
        public static void PreInvoke(XmlNode config, IUriResource res, string methodName, ref bool cancelInvoke)
        {
            // The stage name is compared as this exact spelling, so a config Point must contain
            // "Preinovke" or be "*" for this stage to run.
            if (!Matching(config, res, methodName, "Preinovke"))
                return;
            IUriResourceInterceptor interceptor = LoadResourceInterceptor(config, res);
            interceptor.Preinvoke(res, ref cancelInvoke);
        }
        /// <summary>
        /// 资源路径调用后拦截
        /// </summary>
        /// <param name="config"></param>
        /// <param name="res"></param>
        /// <param name="methodName"></param>
        public static void PostInvoke(XmlNode config, IUriResource res, string methodName)
        {
            if (!Matching(config, res, methodName, "Postinvoke"))
                return;
            IUriResourceInterceptor interceptor = LoadResourceInterceptor(config, res);
            interceptor.Postinvoke(res);
        }
        /// <summary>
        /// 资源路径调用引发异常拦截
        /// </summary>
        /// <param name="config"></param>
        /// <param name="res"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool ExceptionHandler(XmlNode config, IUriResource res, Exception ex)
        {
            // No Matching check is made here, so the interceptor runs for every exception thrown
            // by a configured resource.
            IUriResourceInterceptor interceptor = LoadResourceInterceptor(config, res);
            return interceptor.Exceptionhandler(res, ex);
        }
        /// <summary>
        /// 资源访问前拦截事件
        /// </summary>
        /// <param name="cancelInvoke">取消资源访问</param>
        /// <param name="res">资源路径对象</param>
        public virtual void Preinvoke(IUriResource res, ref bool cancelInvoke)
        {
        }
        /// <summary>
        /// 资源访问后拦截事件
        /// </summary>
        /// <param name="res">资源路径对象</param>
        public virtual void Postinvoke(IUriResource res)
        {
        }
        /// <summary>
        /// 资源访问引发异常处理
        /// </summary>
        /// <param name="res">资源路径对象</param>
        /// <param name="ex">引发的异常对象</param>
        /// <returns>True:继续往外层抛出ex异常;False:结束抛出ex异常</returns>
        public virtual bool Exceptionhandler(IUriResource res, Exception ex)
        {
            // Returning false ends propagation of the exception, per the interface contract.
            return false;
        }
    }
}
