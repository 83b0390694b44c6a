/*
 * Declares web access to a device using AngleSharp HTML types: loading a named form, reading form
 * values and checking that the required fields are present, posting values, and fetching pages as
 * parsed documents, strings or bytes.
 */
using AngleSharp.Html.Dom;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Services.Talrono
{
    public interface IWebService
    {
        IDictionary<string, object> GetAndValidateFormValues(IHtmlFormElement formElement, string[] requiredFields);
        void ValidateFormFields(IEnumerable<IHtmlInputElement> formInputElements, string[] requiredFields);
        /// <summary>
        /// actionUri is optional and defaults to null.
        /// </summary>
        Task<IHtmlFormElement> LoadForm(IDeviceReference deviceReference, string uri, string formName, CancellationToken cancellationToken, string actionUri = null);
        /// <summary>
        /// Returns a Uri once the values have been posted.
        /// </summary>
        Task<Uri> PostValuesAsync(IDeviceReference device, string path, IDictionary<string, object> formValues, CancellationToken cancellationToken);
        Task<IHtmlDocument> GetDocumentAsync(IDeviceReference device, string path, CancellationToken cancellationToken);
        Task<string> GetDocumentAsStringAsync(IDeviceReference device, string path, CancellationToken cancellationToken);
        Task<byte[]> DownloadAsByteArray(IDeviceReference device, string path, CancellationToken cancellationToken);
    }
}
