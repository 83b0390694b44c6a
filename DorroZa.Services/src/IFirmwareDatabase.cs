/*
 * Declares fetching the firmware image list through an event-based pattern.
 */
using System;

namespace DorroZa.Services
{
    public interface IFirmwareDatabase
    {
        void GetImageListAsync(object userState);

        event EventHandler<GetImageListCompletedEventArgs> GetImageListCompleted;
    }
}
