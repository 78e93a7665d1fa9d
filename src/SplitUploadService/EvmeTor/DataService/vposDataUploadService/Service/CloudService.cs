/*
 * An empty service interface that declares no members to implement.
 */
namespace EvmeTor.DataService.vposDataUploadService.Service
{
    public interface CloudService
    {
    }
}
