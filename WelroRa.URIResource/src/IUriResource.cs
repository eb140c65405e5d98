using System.Windows.Forms;


namespace WelroRa.URIResource {
    public interface IUriResource {
        /// <summary>
        /// URI 完整字符串
        /// </summary>
        string Location { get; set; } // 路径
        string HttpMethod { get; set; } // HTTP协议方法
        string AuthenticationString { get; set; } // 认证字串
        UriResourcePath Path { get; set; } // 路径
        UriResourceNameValueCollection Form { get; set; } // 表单
        UriResourceNameValueCollection Query { get; set; } // 查询
        UriResourceFile RequestFile { get; set; } // 请求文件
        string ContentType { get; set; } // “Body”类型
        string Content { get; set; } // “Body”内容
        UriResourceFile ResponseFile { get; set; } // 响应文件

        /// <summary>
        /// 调用 Get 操作
        /// </summary>
        void Get(); // Get()方法
        void Post(); // Post()方法
        void Put(); // Put()方法
        void Delete(); // Delete()方法
    }
}
