/*
 * Holds an id, a key and a data string together.
 */
namespace EvmeTor.DataService.vposDataUploadService.Model
{
    public class PushJobVO
    {
        public long Id { get; set; }
        public string Key { get; set; }
        public string Data { get; set; }
    }
}
