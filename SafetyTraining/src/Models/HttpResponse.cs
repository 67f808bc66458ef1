/*
 * Generic envelope for a service reply: code, message and header text, plus a typed payload.
 */
namespace SafetyTraining.Models
{
    public class HttpResponse<T> where T : class
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string MessageHeader { get; set; }
        public T ResponseData { get; set; }
    }
}
