/*
 * Single shared entry point for the cloud API wrappers; each getter builds a new wrapper for the
 * given base URL on every call and caches nothing.
 */
namespace EvmeTor.DataService.vposDataUploadService.Api
{
    /// <summary>
    /// 云端接口的入口 (每个地址一个接口对象)
    /// </summary>
    public class ApiService
    {
        public static ApiService Instance { get; } = new ApiService();

        public static ApiService GetInstance()
        {
            return Instance;
        }

        public DataUploadApi GetDataUploadApi(string url)
        {
            return new DataUploadApi(url);
        }

        public AuthApi GetAuthApi(string url)
        {
            return new AuthApi(url);
        }

        public ERPCloudApi GetERPCloudApi(string url)
        {
            return new ERPCloudApi(url);
        }
    }
}
