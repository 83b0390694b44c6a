/*
 * Completion arguments for an image-list request, reporting no error and no cancellation; the
 * images are copied into a list at construction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DorroZa.Services
{
    public class GetImageListCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetImageListCompletedEventArgs(IEnumerable<FirmwareFile> images, object userState)
            : base(null, false, userState)
        {
            Images = images.ToList();
        }

        public IEnumerable<FirmwareFile> Images { get; set; }
    }
}
