using Newtonsoft.Json;

namespace EvmeTor.Im.MqttKit.Model
{
    /// <summary>
    /// Wire shape of a notification. The JsonProperty strings fix the JSON keys, so a property can
    /// be renamed but a key cannot. A key missing from the payload leaves strings null and
    /// AtMe/AtAll false.
    /// </summary>
    public class MQNotificationMessage
    {
        /// <summary>
        /// Stays 0 when "msgServerId" is absent, so 0 cannot be told apart from a missing id.
        /// </summary>
        [JsonProperty("msgServerId")] public long MsgServerId { get; set; }
        [JsonProperty("msgServerTime")] public string MsgServerTime { get; set; }

        /// <summary>
        /// Notification for chatting(PRIVATE: Private Chat, PLATFORM: Platform)
        /// <br> PRIVATE </br>
        /// <br> PLATFORM </br>
        /// </summary>
        [JsonProperty("targetType")] public string TargetType { get; set; }

        [JsonProperty("targetId")] public string TargetId { get; set; }
        [JsonProperty("fromId")] public string FromId { get; set; }

        /// <summary>
        /// text|image|voice|video|file|markdown|richtext|placeholder
        /// <br> text </br>
        /// <br> image </br>
        /// <br> voice </br>
        /// <br> video </br>
        /// <br> file </br>
        /// <br> markdown </br>
        /// <br> richtext </br>
        /// <br> placeholder </br>
        /// </summary>
        [JsonProperty("msgType")] public string MsgType { get; set; }

        [JsonProperty("msgNotification")] public string MsgNotification { get; set; }
        [JsonProperty("msgBody")] public string MsgBody { get; set; }

        /// <summary>
        /// Was @ to me.
        /// </summary>
        [JsonProperty("atMe")] public bool AtMe { get; set; }

        /// <summary>
        /// Was @all me.
        /// </summary>
        [JsonProperty("atAll")] public bool AtAll { get; set; }
    }
}
