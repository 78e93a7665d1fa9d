/*
 * Carries one access token string in its accessToken property.
 */
namespace EvmeTor.DataService.vposDataUploadService.Model
{
    public class TokenVO
    {
        public string accessToken { get; set; }
    }
}
