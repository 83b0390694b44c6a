/*
 * Talks to a device's web interface over HTTP. It fetches pages with Basic authentication, parses
 * them with AngleSharp, finds a named POST form, checks its named inputs against an expected set,
 * collects their values and posts values back. LoadForm, GetAndValidateFormValues and
 * PostValuesAsync chain in that order. Each request builds its own HttpClient from Protocol and
 * the device IP, with redirects disabled.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AngleSharp.Html.Parser;
using AngleSharp.Html.Dom;
using AngleSharp.Dom;

namespace DorroZa.Services.Talrono
{
    public class WebService : IWebService
    {
       /// <summary>
       /// The scheme used for the base address and in error messages.
       /// </summary>
       public string Protocol { get; set; } = "https";

        public IDictionary<string, object> GetAndValidateFormValues(IHtmlFormElement formElement, string[] requiredFields)
        {
            // Only input elements with a name attribute count. Validation runs before values are
            // read, so an incompatible form throws before anything is collected.
            var formInputElements = formElement.Descendents<IHtmlInputElement>().Where(e => e.HasAttribute("name")).ToArray();
            this.ValidateFormFields(formInputElements, requiredFields);
            return this.GetFormValues(formInputElements);
        }

        public void ValidateFormFields(IEnumerable<IHtmlInputElement> formInputElements, string[] requiredFields)
        {
            // The named inputs must match the required names exactly. With required a and b, a
            // form with a, b and c fails the count check, and a form with a and c fails the
            // membership check.
            var existingFields = new HashSet<string>(formInputElements.Select(e => e.Attributes["name"].Value));
            if (existingFields.Count != requiredFields.Length)
            {
                throw new Exception("Device not compatible.");
            }

            if (requiredFields.Any(requiredField => !existingFields.Contains(requiredField)))
            {
                throw new Exception("Device not compatible.");
            }       
        }

        public async Task<IHtmlFormElement> LoadForm(IDeviceReference deviceReference, string uri, string formName, CancellationToken cancellationToken, string actionUri = null)
        {
            var document = await this.GetDocumentAsync(deviceReference, uri, cancellationToken);
            // A form matches when its name equals formName, its method is post in any letter case,
            // and its lowercased action equals actionUri, or uri when actionUri is null. Zero or
            // several matches both throw.
            var formElements = document
                .QuerySelectorAll("form")
                .Where(e => e.Attributes["name"]?.Value == formName
                    && e.Attributes["method"]?.Value.ToLower() == "post"
                    && e.Attributes["action"]?.Value.ToLower() == (actionUri ?? uri))
                .ToArray();
            if (formElements.Length != 1)
            {
                throw new Exception("Device not compatible.");
            }

            return (IHtmlFormElement)formElements.Single();
        }

        private IDictionary<string, object> GetFormValues(IEnumerable<IHtmlInputElement> formInputElements)
        {
            // Unchecked checkboxes are left out, as an HTML form submission omits them. The value
            // attribute takes priority over the element's current value, and two inputs sharing a
            // name make ToDictionary throw.
            return formInputElements
                .Where(e => !this.IsUncheckedCheckbox(e))
                .ToDictionary(e => e.Attributes["name"].Value, e => (object)(e.Attributes["value"]?.Value ?? e.Value));
        }

        private bool IsUncheckedCheckbox(IHtmlInputElement element)
        {
            // An input without a type attribute is treated as not a checkbox and is always kept.
            if (element.Attributes["type"]?.Value != "checkbox")
            {
                return false;
            }

            return !element.HasAttribute("checked");
        }

        private HttpClient MakeHttpClient(IDeviceReference device)
        {
            // Redirects are disabled so that a 302 reaches PostValuesAsync, which returns its
            // Location instead of following it.
            return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(string.Format("{0}://{1}", this.Protocol, device.IpAddress)),
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Basic", this.MakeAuthHeaderValue(device.AdminPassword)),
                },
            };
        }

        public async Task<Uri> PostValuesAsync(IDeviceReference device, string path, IDictionary<string, object> formValues, CancellationToken cancellationToken)
        {
            using (var client = this.MakeHttpClient(device))
            {
                HttpContent content;
                // Any Stream value switches to multipart content. Otherwise each value is
                // URL-encoded through ToString, and null values stay null.
                if (formValues.Values.OfType<Stream>().Any())
                {
                    content = this.MakeMultipartFormDataContent(formValues);
                }
                else
                {
                    content = new FormUrlEncodedContent(formValues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value?.ToString()));
                }

                var response = await client.PostAsync(path, content, cancellationToken);
                // A 302 yields its Location, any other success yields null, and a failure status
                // throws with the method, address and path in the message.
                if (response.StatusCode == HttpStatusCode.Found)
                {
                    return response.Headers.Location;
                }

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(string.Format("HTTP response {0} from POST {1}://{2}{3}", response.StatusCode, this.Protocol, device.IpAddress, path));
                }

                return null;
            }
        }

        private MultipartFormDataContent MakeMultipartFormDataContent(IDictionary<string, object> formValues)
        {
            var content = new MultipartFormDataContent();
            foreach (var kvp in formValues)
            {
                var stream = kvp.Value as Stream;
                if (stream != null)
                {
                    var keyValuePart = new StreamContent(stream);
                    // Part names are wrapped in quotes here, and stream parts also get the key as
                    // their file name.
                    content.Add(keyValuePart, "\"" + kvp.Key + "\"");
                    keyValuePart.Headers.ContentDisposition.FileName = "\"" + kvp.Key + "\"";
                }
                else
                {
                    var keyValuePart = new StringContent(kvp.Value?.ToString());
                    content.Add(keyValuePart, "\"" + kvp.Key + "\"");
                }
            }

            // At this point the content type carries exactly one parameter, the boundary, and
            // Single depends on that. It is replaced with the same boundary with its double quotes
            // removed.
            var originalBoundary = content.Headers.ContentType.Parameters.Single().Value;
            content.Headers.ContentType.Parameters.Clear();
            content.Headers.ContentType.Parameters.Add(new NameValueHeaderValue("boundary", originalBoundary.Replace("\"", "")));
            return content;
        }

        private string MakeAuthHeaderValue(string password)
        {
            // The user is fixed as admin. The password is encoded as ASCII, so characters outside
            // ASCII become question marks before Base64 encoding.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format("admin:{0}", password)));
        }

        public async Task<IHtmlDocument> GetDocumentAsync(IDeviceReference device, string path, CancellationToken cancellationToken)
        {
            var parser = new HtmlParser();
            // The whole page is read as a string first, then parsed.
            return await parser.ParseDocumentAsync(await this.GetDocumentAsStringAsync(device, path, cancellationToken), cancellationToken);
        }

        public async  Task<string> GetDocumentAsStringAsync(IDeviceReference device, string path, CancellationToken cancellationToken)
        {
            var response = await this.GetAsync(device, path, cancellationToken);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<byte[]> DownloadAsByteArray(IDeviceReference device, string path, CancellationToken cancellationToken)
        {
            var response = await this.GetAsync(device, path, cancellationToken);
            return await response.Content.ReadAsByteArrayAsync();
        }

        private async Task<HttpResponseMessage> GetAsync(IDeviceReference device, string path, CancellationToken cancellationToken)
        {
            using (var client = this.MakeHttpClient(device))
            {
                var response = await client.GetAsync(path, cancellationToken);
                // A non-success status throws here, so both the string and the byte-array readers
                // only ever receive successful responses.
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(string.Format("HTTP response {0} from GET {1}://{2}{3}", response.StatusCode, this.Protocol, device.IpAddress, path));
                }

                return response;
            }
        }
    }
}
