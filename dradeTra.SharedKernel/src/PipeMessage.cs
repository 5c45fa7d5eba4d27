/*
 * Defines the single JSON envelope used for every pipe message, with factory methods that fill it
 * for each kind. Requests get a fresh id, which the matching Success or Fail response echoes,
 * while events carry an empty id. Payload objects become a JToken when the message is created and
 * are decoded on demand with GetPayload.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace dradeTra.SharedKernel
{
    /// <summary>
    /// Single envelope shape used for every pipe message.
    ///
    /// kind = "req"  : UI sends, service replies with same id.
    /// kind = "res"  : service replies, ok/error populated.
    /// kind = "evt"  : service pushes asynchronously; no id.
    /// </summary>
    public sealed class PipeMessage
    {
        public const string KindRequest = "req";
        public const string KindResponse = "res";
        public const string KindEvent = "evt";

        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("kind")] public string Kind { get; set; }
        /// <summary>
        /// Fields marked to ignore nulls drop out of the JSON when unset, so requests carry no ok
        /// or error and failures carry no payload; id and kind are written even when null.
        /// </summary>
        [JsonProperty("method", NullValueHandling = NullValueHandling.Ignore)] public string Method { get; set; }
        [JsonProperty("ok", NullValueHandling = NullValueHandling.Ignore)] public bool? Ok { get; set; }
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)] public string Error { get; set; }
        [JsonProperty("payload", NullValueHandling = NullValueHandling.Ignore)] public JToken Payload { get; set; }

        public T GetPayload<T>()
        {
            // A missing payload returns default(T), which is null for the DTO classes, so callers
            // must handle null rather than expect an empty object.
            if (Payload == null) return default(T);
            return Payload.ToObject<T>();
        }

        public static PipeMessage Request(string method, object payload = null)
        {
            return new PipeMessage
            {
                Id = Guid.NewGuid().ToString("N"),
                Kind = KindRequest,
                Method = method,
                Payload = payload == null ? null : JToken.FromObject(payload)
            };
        }

        public static PipeMessage Success(string id, object payload = null)
        {
            return new PipeMessage
            {
                Id = id,
                Kind = KindResponse,
                Ok = true,
                Payload = payload == null ? null : JToken.FromObject(payload)
            };
        }

        public static PipeMessage Fail(string id, string error)
        {
            return new PipeMessage
            {
                Id = id,
                Kind = KindResponse,
                Ok = false,
                Error = error ?? "unknown error"
            };
        }

        public static PipeMessage Event(string method, object payload = null)
        {
            return new PipeMessage
            {
                Id = string.Empty,
                Kind = KindEvent,
                Method = method,
                Payload = payload == null ? null : JToken.FromObject(payload)
            };
        }
    }
}
