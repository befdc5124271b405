/*
 * Calls a remote JSON service over HTTP POST to confirm that a suborder is ready for delivery, in
 * two request formats, and to recalculate a delivery cost, and defines the request and reply
 * shapes those calls exchange. The constructor stores a base path, a timeout and credentials. Each
 * call builds a fresh RestClient from them, serializes its request object into the body, runs the
 * request synchronously and turns the outcome into a reply object. Transport failures are mapped
 * first: time-outs become 408 and an unresolved host or a refused connection becomes 503. After
 * that, the HTTP status chooses between a success parse and an error parse of the body. Exceptions
 * raised after the request is executed are caught and reported through the reply's message and
 * status fields, so callers must read those fields rather than expect exceptions.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using RestSharp;
using System.Text;
using System.Data;
using BibliotekaKlasa;

namespace BibliotekaKlasa.ECommerce
{
    /// <summary>
    /// Holds the connection settings for one service endpoint and exposes three synchronous POST
    /// calls. The nested classes are the JSON payloads sent and received by those calls.
    /// </summary>
    public class ECommerceHelper
    {

        /// <summary>
        /// Base URL handed to every new RestClient. The V2 and recalculation calls post to a named
        /// resource under it, while the first confirmation call posts to it directly.
        /// </summary>
        protected string WebServicePath;
        /// <summary>
        /// Passed to RestClient.Timeout, which RestSharp reads in milliseconds. When it elapses, a
        /// call returns a reply with status 408 instead of throwing.
        /// </summary>
        protected int WebServiceTimeout;
        /// <summary>
        /// Username and password are read only by ConfirmSuborderReadyForDelivery, which combines
        /// them into a Basic authorization header. The other two calls send no credentials.
        /// </summary>
        protected string WebServiceUsername;
        protected string WebServicePassword;


        /// <summary>
		/// Konstruktor ECommerceHelper
		/// </summary>
        public ECommerceHelper(string WebServicePath, int WebServiceTimeout, string WebServiceUsername, string WebServicePassword)
		{
            // Values are stored as given, without checks, and nothing is contacted until one of
            // the calls runs.
            this.WebServicePath = WebServicePath;
            this.WebServiceTimeout = WebServiceTimeout;
            this.WebServiceUsername = WebServiceUsername;
            this.WebServicePassword = WebServicePassword; 
        }

        /// <summary>
        /// Posts the request with Basic authentication and Microsoft-style dates, then unwraps a
        /// two-layer reply. The outer JSON maps onto Response, and its RawData string holds a
        /// second JSON document, which is parsed as either the success or the error shape. The
        /// returned Response carries the final status and, on failure, the first service message in
        /// exceptionMessage.
        /// </summary>
        public Response ConfirmSuborderReadyForDelivery(ConfirmSuborderForDelivery csd)
        {
            // Each call builds its own client and request from the fields, so nothing is reused
            // between calls.
            RestClient restClient = new RestClient(WebServicePath);

            restClient.Timeout = WebServiceTimeout;
            // An empty resource makes the request post straight to WebServicePath rather than to a
            // sub-path.
            RestRequest restRequest = new RestRequest("", Method.POST);

            // Standard Basic scheme. For user "a" and password "b", the UTF-8 bytes of "a:b"
            // encode to "YTpi" in Base64, which gives the header value "Basic YTpi".
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(WebServiceUsername + ":" + WebServicePassword);
            restRequest.AddHeader("authorization", "Basic " + System.Convert.ToBase64String(byteArray));

            // Ignore drops members that equal their type default, so shop_id 0 or a null products
            // list is left out of the body. MicrosoftDateFormat writes date as a /Date(...)/ token
            // rather than ISO 8601. This runs before the try, so a serialization failure reaches
            // the caller as an exception.
            string sPoslatiPodaci = JsonConvert.SerializeObject(csd, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            });

            // When a parameter is the request body, RestSharp uses the parameter name as its
            // content type.
            restRequest.AddParameter("application/json", sPoslatiPodaci, ParameterType.RequestBody);

            // Declared before the try so the catch block can still report whatever body and status
            // arrived before an exception.
            string sResponse = "";
            // Unused stands for "no status received yet". It survives into the catch result only
            // when Execute itself throws.
            HttpStatusCode httpStatusCode = HttpStatusCode.Unused;
            try
            {
                // Execute is synchronous and normally reports transport problems through
                // ResponseStatus and ErrorMessage rather than by throwing, which is why the checks
                // below read those properties.
                IRestResponse restResponse = restClient.Execute(restRequest);
                sResponse = restResponse.Content;
                httpStatusCode = restResponse.StatusCode;

                // Time-outs and two kinds of connection failure get fixed statuses before the HTTP
                // status is examined: a time-out becomes 408 RequestTimeout, and an unresolved
                // host or a refused connection becomes 503 ServiceUnavailable.
                if (restResponse.ResponseStatus == ResponseStatus.TimedOut)
                {
                    ECommerceHelper.Response timeout = new ECommerceHelper.Response();
                    timeout.exceptionMessage = "Timed out";
                    timeout.httpStatusCode = HttpStatusCode.RequestTimeout;
                    return timeout;
                }
                else if (restResponse.ResponseStatus == ResponseStatus.Error)
                {
                    // Matching is done on exact message text, so any other transport error falls
                    // through to the status check below and is handled by the non-200 branch.
                    if (restResponse.ErrorMessage == "The operation has timed out")
                    {
                        ECommerceHelper.Response timeout = new ECommerceHelper.Response();
                        timeout.exceptionMessage = restResponse.ErrorException.Message;
                        timeout.httpStatusCode = HttpStatusCode.RequestTimeout;
                        return timeout;
                    }
                    else if (restResponse.ErrorMessage.StartsWith("The remote name could not be resolved:"))
                    {
                        ECommerceHelper.Response serviceUnavailable = new ECommerceHelper.Response();
                        serviceUnavailable.exceptionMessage = restResponse.ErrorException.Message;
                        serviceUnavailable.httpStatusCode = HttpStatusCode.ServiceUnavailable;
                        return serviceUnavailable;
                    }
                    else if (restResponse.ErrorMessage.StartsWith("Unable to connect to the remote server"))
                    {
                        ECommerceHelper.Response serviceUnavailable = new ECommerceHelper.Response();
                        serviceUnavailable.exceptionMessage = restResponse.ErrorException.Message;
                        serviceUnavailable.httpStatusCode = HttpStatusCode.ServiceUnavailable;
                        return serviceUnavailable;
                    }
                }

                // Only a 200 reaches the two-stage unwrap. The outer body maps onto Response,
                // whose RawData is expected to hold the inner JSON as a string.
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    Response response = JsonConvert.DeserializeObject<Response>(sResponse,
                                            new JsonSerializerSettings
                                            {
                                                DefaultValueHandling = DefaultValueHandling.Ignore,
                                                DateFormatHandling = DateFormatHandling.IsoDateFormat
                                            });
                    // The transport status overwrites any httpStatusCode read from the body, so
                    // IsOK reflects the 200 at this point.
                    response.httpStatusCode = restResponse.StatusCode;
                    if (response.IsOK)
                    {
                        ResponseOK responseOK = null;
                        try
                        {
                            // The inner document is first parsed as the success shape, whose
                            // messages member is a list. A parse failure is swallowed and leaves
                            // responseOK null, so the error shape is tried next.
                            responseOK = JsonConvert.DeserializeObject<ResponseOK>(response.RawData,
                                                    new JsonSerializerSettings
                                                    {
                                                        DefaultValueHandling = DefaultValueHandling.Ignore,
                                                        DateFormatHandling = DateFormatHandling.IsoDateFormat
                                                    });

                            // Response keeps the responseData from the outer body unless the inner
                            // document supplies its own.
                            if (responseOK != null && responseOK.responseData != null)
                            {
                                response.responseData = responseOK.responseData;
                            }
                        }
                        catch (Exception x)
                        {

                        }

                        // Reached only when the success parse threw or returned null; a non-null
                        // responseOK skips this block even when its responseData is missing.
                        if (responseOK == null)
                        {
                            ResponseError responseError = null;
                            try
                            {
                                // The error shape differs from the success shape only in that
                                // messages is a single Message object instead of a list, which is
                                // why the fields are copied across one by one.
                                responseError = JsonConvert.DeserializeObject<ResponseError>(response.RawData,
                                                        new JsonSerializerSettings
                                                        {
                                                            DefaultValueHandling = DefaultValueHandling.Ignore,
                                                            DateFormatHandling = DateFormatHandling.IsoDateFormat
                                                        });

                                if (responseError != null && responseError.responseData != null)
                                {
                                    response.responseData = new ResponseDataOK();
                                    response.responseData.lang_id = responseError.responseData.lang_id;
                                    response.responseData.locale = responseError.responseData.locale;
                                    response.responseData.status = responseError.responseData.status;

                                    response.responseData.messages = new List<Message>();

                                    // The single message is wrapped in a one-element list so
                                    // callers read both shapes the same way. Its text then becomes
                                    // exceptionMessage.
                                    response.responseData.messages.Add(responseError.responseData.messages);
                                    if (response.responseData.messages.Count > 0)
                                    {
                                        response.exceptionMessage = response.responseData.messages[0].message;
                                    }
                                    // The inner status replaces the HTTP 200. For example, an
                                    // inner status of 404 makes httpStatusCode NotFound, so IsOK
                                    // turns false even though the transport call succeeded.
                                    response.httpStatusCode = (HttpStatusCode)response.responseData.status;
                                }
                            }
                            catch (Exception x)
                            {

                            }
                        }
                    }

                    // Returned whether or not either inner parse succeeded. If both fail, the
                    // caller gets the outer body with httpStatusCode 200.
                    return response;
                }
                else
                {
                    // For non-200 replies, the inner RawData is parsed only as the error shape.
                    // These parses are not wrapped in an inner try, so a failure here goes to the
                    // outer catch.
                    Response response = JsonConvert.DeserializeObject<Response>(sResponse,
                                          new JsonSerializerSettings
                                          {
                                              DefaultValueHandling = DefaultValueHandling.Ignore,
                                              DateFormatHandling = DateFormatHandling.IsoDateFormat
                                          });
                    // The transport status is kept. Unlike the 200 branch, the inner status is
                    // copied into responseData but does not replace httpStatusCode.
                    response.httpStatusCode = restResponse.StatusCode;

                    ResponseError responseError = JsonConvert.DeserializeObject<ResponseError>(response.RawData,
                                        new JsonSerializerSettings
                                        {
                                            DefaultValueHandling = DefaultValueHandling.Ignore,
                                            DateFormatHandling = DateFormatHandling.IsoDateFormat
                                        });

                    // Same copying as in the 200 branch: lang_id, locale and status move into a
                    // new ResponseDataOK, and the single message becomes a one-element list whose
                    // text goes to exceptionMessage.
                    if (responseError != null && responseError.responseData != null)
                    {
                        response.responseData = new ResponseDataOK();
                        response.responseData.lang_id = responseError.responseData.lang_id;
                        response.responseData.locale = responseError.responseData.locale;
                        response.responseData.status = responseError.responseData.status;

                        response.responseData.messages = new List<Message>();

                        response.responseData.messages.Add(responseError.responseData.messages);
                        if (response.responseData.messages.Count > 0)
                        {
                            response.exceptionMessage = response.responseData.messages[0].message;
                        }
                    }

                    return response;
                }
            }
            catch (Exception x)
            {
                // Any exception after the request was sent ends here and is returned rather than
                // rethrown. RawData keeps the raw HTTP body so the caller can see what failed to
                // parse.
                Response response = new Response();
                response.httpStatusCode = HttpStatusCode.Unused;
                response.exceptionMessage = x.Message;
                response.RawData = sResponse;
                // The final status is the one captured after Execute. It is 200 when a 200 body
                // failed to parse, and Unused only when Execute itself threw.
                response.httpStatusCode = httpStatusCode;
                return response;
            }
        }

        /// <summary>
        /// Posts to the ConfirmSuborderReadyForDeliveryB2B resource with no authorization header
        /// and ISO 8601 dates. It reads a flat reply of StatusCode and ErrorMessage instead of the
        /// nested envelope used by ConfirmSuborderReadyForDelivery. The same mapping of transport
        /// failures to 408 and 503 applies first.
        /// </summary>
        public Response ConfirmSuborderReadyForDeliveryV2(ConfirmSuborderForDeliveryV2 csd)
        {
            RestClient restClient = new RestClient(WebServicePath);

            restClient.Timeout = WebServiceTimeout;
            RestRequest restRequest = new RestRequest("ConfirmSuborderReadyForDeliveryB2B", Method.POST);

            // Unlike the first call, dates are written in ISO 8601 and the decimal Total is sent
            // as a JSON number. Ignore still drops ids and counts that are 0.
            string sPoslatiPodaci = JsonConvert.SerializeObject(csd, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            });

            restRequest.AddParameter("application/json", sPoslatiPodaci, ParameterType.RequestBody);

            string sResponse = "";
            HttpStatusCode httpStatusCode = HttpStatusCode.Unused;
            try
            {
                IRestResponse restResponse = restClient.Execute(restRequest);
                sResponse = restResponse.Content;
                httpStatusCode = restResponse.StatusCode;

                // Same transport mapping as the first call: a time-out gives 408, an unresolved
                // host or refused connection gives 503, and anything else falls through to the
                // status check.
                if (restResponse.ResponseStatus == ResponseStatus.TimedOut)
                {
                    ECommerceHelper.Response timeout = new ECommerceHelper.Response();
                    timeout.exceptionMessage = "Timed out";
                    timeout.httpStatusCode = HttpStatusCode.RequestTimeout;
                    return timeout;
                }
                else if (restResponse.ResponseStatus == ResponseStatus.Error)
                {
                    if (restResponse.ErrorMessage == "The operation has timed out")
                    {
                        ECommerceHelper.Response timeout = new ECommerceHelper.Response();
                        timeout.exceptionMessage = restResponse.ErrorException.Message;
                        timeout.httpStatusCode = HttpStatusCode.RequestTimeout;
                        return timeout;
                    }
                    else if (restResponse.ErrorMessage.StartsWith("The remote name could not be resolved:"))
                    {
                        ECommerceHelper.Response serviceUnavailable = new ECommerceHelper.Response();
                        serviceUnavailable.exceptionMessage = restResponse.ErrorException.Message;
                        serviceUnavailable.httpStatusCode = HttpStatusCode.ServiceUnavailable;
                        return serviceUnavailable;
                    }
                    else if (restResponse.ErrorMessage.StartsWith("Unable to connect to the remote server"))
                    {
                        ECommerceHelper.Response serviceUnavailable = new ECommerceHelper.Response();
                        serviceUnavailable.exceptionMessage = restResponse.ErrorException.Message;
                        serviceUnavailable.httpStatusCode = HttpStatusCode.ServiceUnavailable;
                        return serviceUnavailable;
                    }
                }

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    // The reply starts from the transport 200, and body fields are applied on top
                    // only when the body parses.
                    Response response = new Response();
                    response.httpStatusCode = restResponse.StatusCode;
                    try
                    {
                        ConfirmSuborderForDeliveryResponse suborderDeliveryStatus = JsonConvert.DeserializeObject<ConfirmSuborderForDeliveryResponse>(sResponse,
                                                new JsonSerializerSettings
                                                {
                                                    DefaultValueHandling = DefaultValueHandling.Ignore,
                                                    DateFormatHandling = DateFormatHandling.IsoDateFormat
                                                });
                        if (suborderDeliveryStatus != null)
                        {
                            // A status present in the body takes precedence over the HTTP 200, so
                            // the service can report a failure inside a successful transport
                            // reply.
                            if (suborderDeliveryStatus.StatusCode.HasValue)
                            {
                                response.httpStatusCode = suborderDeliveryStatus.StatusCode.Value;
                            }
                            if (suborderDeliveryStatus.ErrorMessage != null)
                            {
                                response.exceptionMessage = suborderDeliveryStatus.ErrorMessage;
                            }
                        }
                    }
                    catch (Exception x)
                    {

                    }

                    // A body that fails to parse is ignored, so the caller then sees status 200
                    // with no message.
                    return response;
                }
                else
                {
                    // Non-200 replies keep the HTTP status. Only an ErrorMessage from the body is
                    // copied, and any StatusCode in the body is not used.
                    Response response = new Response();
                    response.httpStatusCode = restResponse.StatusCode;
                    try
                    {
                        ConfirmSuborderForDeliveryResponse suborderDeliveryStatus = JsonConvert.DeserializeObject<ConfirmSuborderForDeliveryResponse>(sResponse,
                                              new JsonSerializerSettings
                                              {
                                                  DefaultValueHandling = DefaultValueHandling.Ignore,
                                                  DateFormatHandling = DateFormatHandling.IsoDateFormat
                                              });

                        if (suborderDeliveryStatus != null)
                        {
                            if (suborderDeliveryStatus.ErrorMessage != null)
                            {
                                response.exceptionMessage = suborderDeliveryStatus.ErrorMessage;
                            }
                        }
                    }
                    catch (Exception x)
                    {

                    }

                    return response;
                }
            }
            catch (Exception x)
            {
                // As in the first call, exceptions are returned as data. The status is the one
                // captured after Execute, or Unused if Execute itself threw.
                Response response = new Response();
                response.httpStatusCode = HttpStatusCode.Unused;
                response.exceptionMessage = x.Message;
                response.RawData = sResponse;
                response.httpStatusCode = httpStatusCode;
                return response;
            }
        }

        #region Calculate shipping cost

        /// <summary>
        /// Posts a cost recalculation request to the RecalculateDeliveryCostB2B resource and
        /// returns the service's own RecalculateDeliveryCostResponse. Callers therefore get both
        /// the outcome fields and the priced item in one object. Transport failures and exceptions
        /// are folded into StatusCode and ErrorMessage, the same way as in the confirmation calls.
        /// </summary>
        public RecalculateDeliveryCostResponse RecalculateDeliveryCost(RecalculateDeliveryCostRequest csd)
        {
            RestClient restClient = new RestClient(WebServicePath);

            restClient.Timeout = WebServiceTimeout;
            RestRequest restRequest = new RestRequest("RecalculateDeliveryCostB2B", Method.POST);

            string sPoslatiPodaci = JsonConvert.SerializeObject(csd, new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            });

            restRequest.AddParameter("application/json", sPoslatiPodaci, ParameterType.RequestBody);

            string sResponse = "";
            HttpStatusCode httpStatusCode = HttpStatusCode.Unused;
            try
            {
                IRestResponse restResponse = restClient.Execute(restRequest);
                sResponse = restResponse.Content;
                httpStatusCode = restResponse.StatusCode;

                // Failures are reported through StatusCode and ErrorMessage, since this reply type
                // has no exceptionMessage or httpStatusCode.
                if (restResponse.ResponseStatus == ResponseStatus.TimedOut)
                {
                    RecalculateDeliveryCostResponse timeout = new RecalculateDeliveryCostResponse();
                    timeout.ErrorMessage = "Timed out";
                    timeout.StatusCode = HttpStatusCode.RequestTimeout;
                    return timeout;
                }
                else if (restResponse.ResponseStatus == ResponseStatus.Error)
                {
                    if (restResponse.ErrorMessage == "The operation has timed out")
                    {
                        RecalculateDeliveryCostResponse timeout = new RecalculateDeliveryCostResponse();
                        timeout.ErrorMessage = restResponse.ErrorException.Message;
                        timeout.StatusCode = HttpStatusCode.RequestTimeout;
                        return timeout;
                    }
                    else if (restResponse.ErrorMessage.StartsWith("The remote name could not be resolved:"))
                    {
                        RecalculateDeliveryCostResponse serviceUnavailable = new RecalculateDeliveryCostResponse();
                        serviceUnavailable.ErrorMessage = restResponse.ErrorException.Message;
                        serviceUnavailable.StatusCode = HttpStatusCode.ServiceUnavailable;
                        return serviceUnavailable;
                    }
                    else if (restResponse.ErrorMessage.StartsWith("Unable to connect to the remote server"))
                    {
                        RecalculateDeliveryCostResponse serviceUnavailable = new RecalculateDeliveryCostResponse();
                        serviceUnavailable.ErrorMessage = restResponse.ErrorException.Message;
                        serviceUnavailable.StatusCode = HttpStatusCode.ServiceUnavailable;
                        return serviceUnavailable;
                    }
                }

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    // Preset with the transport 200 so that a body that cannot be parsed still
                    // yields a reply carrying that status.
                    RecalculateDeliveryCostResponse shippingCostCalculationResponse = new RecalculateDeliveryCostResponse();
                    shippingCostCalculationResponse.StatusCode = restResponse.StatusCode;
                    try
                    {
                        RecalculateDeliveryCostResponse parsedResponse = JsonConvert.DeserializeObject<RecalculateDeliveryCostResponse>(sResponse,
                                                new JsonSerializerSettings
                                                {
                                                    DefaultValueHandling = DefaultValueHandling.Ignore,
                                                    DateFormatHandling = DateFormatHandling.IsoDateFormat
                                                });
                        if (parsedResponse != null)
                        {
                            // A parsed body replaces the preset object entirely, so StatusCode and
                            // ErrorMessage now come from the body. If the body omits StatusCode it
                            // stays 0, so IsOK is true only when the body itself reports 200.
                            shippingCostCalculationResponse = parsedResponse;
                            shippingCostCalculationResponse.StatusCode = parsedResponse.StatusCode;
                            if (parsedResponse.ErrorMessage != null)
                            {
                                shippingCostCalculationResponse.ErrorMessage = parsedResponse.ErrorMessage;
                            }
                        }
                    }
                    catch (Exception x)
                    {

                    }

                    return shippingCostCalculationResponse;
                }
                else
                {
                    // Non-200 replies keep the transport status and only the body's ErrorMessage.
                    // NopWarehouseId, NopSuborderId and OrderArtikal from the body are not copied.
                    RecalculateDeliveryCostResponse shippingCostCalculationResponse = new RecalculateDeliveryCostResponse();
                    shippingCostCalculationResponse.StatusCode = restResponse.StatusCode;
                    try
                    {
                        RecalculateDeliveryCostResponse parsedResponse = JsonConvert.DeserializeObject<RecalculateDeliveryCostResponse>(sResponse,
                                              new JsonSerializerSettings
                                              {
                                                  DefaultValueHandling = DefaultValueHandling.Ignore,
                                                  DateFormatHandling = DateFormatHandling.IsoDateFormat
                                              });

                        if (parsedResponse != null)
                        {
                            if (parsedResponse.ErrorMessage != null)
                            {
                                shippingCostCalculationResponse.ErrorMessage = parsedResponse.ErrorMessage;
                            }
                        }
                    }
                    catch (Exception x)
                    {

                    }

                    return shippingCostCalculationResponse;
                }
            }
            catch (Exception x)
            {
                // StatusCode ends as the status captured after Execute, or Unused if Execute
                // itself threw. Unlike Response, this type keeps no raw body.
                RecalculateDeliveryCostResponse shippingCostCalculationResponse = new RecalculateDeliveryCostResponse();
                shippingCostCalculationResponse.StatusCode = HttpStatusCode.Unused;
                shippingCostCalculationResponse.ErrorMessage = x.Message;
                shippingCostCalculationResponse.StatusCode = httpStatusCode;
                return shippingCostCalculationResponse;
            }

        }

        #endregion

        #region Classes

        /// <summary>
        /// Request body for ConfirmSuborderReadyForDelivery. Because the class is a DataContract,
        /// Json.NET writes only the DataMember properties, under their property names.
        /// total_packages and total are sent as JSON strings, not numbers.
        /// </summary>
        [Serializable]
        [DataContract]
        public class ConfirmSuborderForDelivery
        {
            private int _shop_id;
            [DataMember]
            public int shop_id { get => _shop_id; set => _shop_id = value; }

            private int _suborder_id;
            [DataMember]
            public int suborder_id { get => _suborder_id; set => _suborder_id = value; }

            /// <summary>
            /// Written as a JSON array of integers. If left null, the Ignore setting omits it from
            /// the body.
            /// </summary>
            private List<int> _products;
            [DataMember]
            public List<int> products { get => _products; set => _products = value; }

            private string _total_packages;
            [DataMember]
            public string total_packages { get => _total_packages; set => _total_packages = value; }

            private DateTime _date;
            [DataMember]
            public DateTime date { get => _date; set => _date = value; }

            private string _total;
            [DataMember]
            public string total { get => _total; set => _total = value; }

            private string _document_number;
            [DataMember]
            public string document_number { get => _document_number; set => _document_number = value; }

            public ConfirmSuborderForDelivery()
            {
                // Defaults to the local current time at construction, so the date is written
                // unless a caller sets it to DateTime.MinValue, which Ignore would drop.
                date = DateTime.Now;
            }
        }


        /// <summary>
        /// Success form of the inner data: a status, language fields and a list of messages.
        /// ConfirmSuborderReadyForDelivery also fills one of these from ResponseDataError, so
        /// callers always read this shape.
        /// </summary>
        [Serializable]
        [DataContract]
        public class ResponseDataOK
        {
            /// <summary>
            /// Integer status reported by the service. On the error path of a 200 reply it is cast
            /// to HttpStatusCode and becomes the reply's status.
            /// </summary>
            private int _status;
            [DataMember]
            public int status { get => _status; set => _status = value; }

            private string _lang_id;
            [DataMember]
            public string lang_id { get => _lang_id; set => _lang_id = value; }

            private string _locale;
            [DataMember]
            public string locale { get => _locale; set => _locale = value; }

            private List<Message> _messages;
            [DataMember]
            public List<Message> messages { get => _messages; set => _messages = value; }

            public ResponseDataOK()
            {
            }
        }

        /// <summary>
        /// Error form of the inner data. It matches ResponseDataOK except that messages holds one
        /// Message object, so a JSON array in that position does not fit this shape.
        /// </summary>
        [Serializable]
        [DataContract]
        public class ResponseDataError
        {
            private int _status;
            [DataMember]
            public int status { get => _status; set => _status = value; }

            private string _lang_id;
            [DataMember]
            public string lang_id { get => _lang_id; set => _lang_id = value; }

            private string _locale;
            [DataMember]
            public string locale { get => _locale; set => _locale = value; }

            private Message _messages;
            [DataMember]
            public Message messages { get => _messages; set => _messages = value; }

            public ResponseDataError()
            {
            }
        }

        /// <summary>
        /// Result of both confirmation calls. httpStatusCode starts as Unused, so a new instance
        /// does not report IsOK. exceptionMessage carries either a transport or parse error text or
        /// the first service message.
        /// </summary>
        [Serializable]
        [DataContract]
        public class Response
        {
            public Response()
            {
                httpStatusCode = HttpStatusCode.Unused;
            }

            private ResponseDataOK _responseData;
            [DataMember]
            public ResponseDataOK responseData { get => _responseData; set => _responseData = value; }

            private HttpStatusCode _httpStatusCode;
            [DataMember]
            public HttpStatusCode httpStatusCode { get => _httpStatusCode; set => _httpStatusCode = value; }

            private string _exceptionMessage;
            [DataMember]
            public string exceptionMessage { get => _exceptionMessage; set => _exceptionMessage = value; }

            /// <summary>
            /// Derived only from httpStatusCode. It is a DataMember, so it appears in serialized
            /// output, and its empty setter lets deserialization accept a value without changing
            /// the result.
            /// </summary>
            [DataMember]
            public bool IsOK
            {
                get
                {
                    return (httpStatusCode == HttpStatusCode.OK);
                }
                set
                {

                }
            }

            /// <summary>
            /// In the first confirmation call this holds the inner JSON document as a string, which
            /// is parsed a second time into ResponseOK or ResponseError. When an exception is
            /// caught, it holds the raw HTTP body instead.
            /// </summary>
            private string _RawData;
            [DataMember]
            public string RawData { get => _RawData; set => _RawData = value; }
        }

        /// <summary>
        /// Wrapper used to parse RawData in its success form.
        /// </summary>
        [Serializable]
        [DataContract]
        public class ResponseOK
        {
            private ResponseDataOK _responseData;
            [DataMember]
            public ResponseDataOK responseData { get => _responseData; set => _responseData = value; }

            public ResponseOK()
            {
            }
        }

        /// <summary>
        /// Wrapper used to parse RawData in its error form, where responseData.messages is a single
        /// object.
        /// </summary>
        [Serializable]
        [DataContract]
        public class ResponseError
        {
            private ResponseDataError _responseData;
            [DataMember]
            public ResponseDataError responseData { get => _responseData; set => _responseData = value; }

            public ResponseError()
            {
            }
        }

        /// <summary>
        /// One service message. Only its text is read, as the source of exceptionMessage.
        /// </summary>
        [Serializable]
        [DataContract]
        public class Message
        {
            private string _message;
            [DataMember]
            public string message { get => _message; set => _message = value; }

            public Message()
            {
            }
        }

        #endregion

        #region Nove Klase
        /// <summary>
        /// Request body for ConfirmSuborderReadyForDeliveryV2. Without DataContract, Json.NET
        /// writes every public property under its own name, including the Artikli list. Total is a
        /// decimal and UkupnoPaketa an int, unlike the string fields of ConfirmSuborderForDelivery.
        /// </summary>
        [Serializable]
        public class ConfirmSuborderForDeliveryV2
        {
            private int _NopWarehouseId;
            public int NopWarehouseId
            {
                get => _NopWarehouseId; set => _NopWarehouseId = value;
            }

            private int _NopSuborderId;
            public int NopSuborderId
            {
                get => _NopSuborderId; set => _NopSuborderId = value;
            }

            private List<Artikal> _Artikli;
            public List<Artikal> Artikli
            {
                get => _Artikli; set => _Artikli = value;
            }

            private int _UkupnoPaketa;
            public int UkupnoPaketa
            {
                get => _UkupnoPaketa; set => _UkupnoPaketa = value;
            }


            private DateTime _Datum;
            public DateTime Datum
            {
                get => _Datum; set => _Datum = value;
            }

            private decimal _Total;
            public decimal Total
            {
                get => _Total; set => _Total = value;
            }

            private string _DocumentNumber;
            public string DocumentNumber
            {
                get => _DocumentNumber; set => _DocumentNumber = value;
            }


            public ConfirmSuborderForDeliveryV2()
            {
                // Datum defaults to the local current time, and the V2 call writes it in ISO 8601.
                Datum = DateTime.Now;
            }

            /// <summary>
            /// Item line of the V2 request. It is a separate type from the Artikal classes with the
            /// same name nested in the other request and the reply, so instances cannot be shared
            /// between them. A Kolicina of 0 is left out of the JSON.
            /// </summary>
            public class Artikal
            {
                private string _GalromexSifra;
                public string GalromexSifra
                {
                    get => _GalromexSifra; set => _GalromexSifra = value;
                }

                private int _Kolicina;
                public int Kolicina
                {
                    get => _Kolicina; set => _Kolicina = value;
                }
            }
        }

        /// <summary>
        /// Request body for RecalculateDeliveryCost. It has the same members as
        /// ConfirmSuborderForDeliveryV2 except UkupnoPaketa, and it is serialized the same way.
        /// </summary>
        [Serializable]
        public class RecalculateDeliveryCostRequest
        {
            private int _NopWarehouseId;
            public int NopWarehouseId
            {
                get => _NopWarehouseId; set => _NopWarehouseId = value;
            }

            private int _NopSuborderId;
            public int NopSuborderId
            {
                get => _NopSuborderId; set => _NopSuborderId = value;
            }

            private List<Artikal> _Artikli;
            public List<Artikal> Artikli
            {
                get => _Artikli; set => _Artikli = value;
            }

            private DateTime _Datum;
            public DateTime Datum
            {
                get => _Datum; set => _Datum = value;
            }

            private decimal _Total;
            public decimal Total
            {
                get => _Total; set => _Total = value;
            }

            private string _DocumentNumber;
            public string DocumentNumber
            {
                get => _DocumentNumber; set => _DocumentNumber = value;
            }

            public RecalculateDeliveryCostRequest()
            {
                // Defaults to the local current time, as in the V2 confirmation request.
                Datum = DateTime.Now;
            }

            /// <summary>
            /// Has the same two members as the V2 item but is a distinct type, so a list built for
            /// one request type cannot be assigned to the other.
            /// </summary>
            public class Artikal
            {
                private string _GalromexSifra;
                public string GalromexSifra
                {
                    get => _GalromexSifra; set => _GalromexSifra = value;
                }

                private int _Kolicina;
                public int Kolicina
                {
                    get => _Kolicina; set => _Kolicina = value;
                }
            }
        }

        /// <summary>
        /// Reply of RecalculateDeliveryCost. The same type carries both the service payload and the
        /// transport outcome, because RecalculateDeliveryCost writes StatusCode and ErrorMessage
        /// into it for time-outs, connection failures and exceptions.
        /// </summary>
        [Serializable]
        public class RecalculateDeliveryCostResponse
        {
            private HttpStatusCode _StatusCode;
            public HttpStatusCode StatusCode
            {
                get => _StatusCode; set => _StatusCode = value;
            }

            private String _ErrorMessage;
            public String ErrorMessage
            {
                get => _ErrorMessage; set => _ErrorMessage = value;
            }

            /// <summary>
            /// True only for status 200 with a null or empty ErrorMessage. For example, status 200
            /// with ErrorMessage "x" gives false, while status 200 with "" gives true. JsonIgnore
            /// keeps it out of the JSON.
            /// </summary>
            [JsonIgnore]
            public bool IsOK
            {
                get {
                    if (StatusCode != HttpStatusCode.OK || !String.IsNullOrEmpty(ErrorMessage)) {
                        return false;
                    }
                    return true;
                }
            }

            private int _NopWarehouseId;
            public int NopWarehouseId
            {
                get => _NopWarehouseId; set => _NopWarehouseId = value;
            }

            private int _NopSuborderId;
            public int NopSuborderId
            {
                get => _NopSuborderId; set => _NopSuborderId = value;
            }

            /// <summary>
            /// A single item rather than a list, and, unlike the request items, it adds a decimal
            /// Cena.
            /// </summary>
            private Artikal _OrderArtikal;

            public Artikal OrderArtikal
            {
                get => _OrderArtikal; set => _OrderArtikal = value;
            }

            /// <summary>
            /// Item of the recalculation reply. It shares its name with the request item types but
            /// is a different class with an extra Cena member, so values must be copied between
            /// them field by field.
            /// </summary>
            public class Artikal
            {
                private string _GalromexSifra;
                public string GalromexSifra
                {
                    get => _GalromexSifra; set => _GalromexSifra = value;
                }

                private int _Kolicina;
                public int Kolicina
                {
                    get => _Kolicina; set => _Kolicina = value;
                }

                private decimal _Cena;
                public decimal Cena
                {
                    get => _Cena; set => _Cena = value;
                }
            }
        }

        /// <summary>
        /// Flat reply read by ConfirmSuborderReadyForDeliveryV2. StatusCode is nullable, and the V2
        /// call copies it into the result only when it has a value.
        /// </summary>
        [Serializable]
        public class ConfirmSuborderForDeliveryResponse
        {
            private HttpStatusCode? _StatusCode;
            public HttpStatusCode? StatusCode
            {
                get => _StatusCode; set => _StatusCode = value;
            }

            private String _ErrorMessage;
            public String ErrorMessage
            {
                get => _ErrorMessage; set => _ErrorMessage = value;
            }

            public ConfirmSuborderForDeliveryResponse()
            {
                // These are presets. Values present in the body replace them when the reply is
                // deserialized.
                StatusCode = HttpStatusCode.Unused;
                ErrorMessage = null;
            }
        }
        #endregion
    }
}
