/*
 * Reports the UTC time at which an advertisement becomes available.
 */
using System;

namespace Client.MainMenu
{
    public interface IAdvertisementManager
    {
        DateTime GetAdAvailableTimeUtc();
    }
}
