/*
 * Lists the possible outcomes of an attempt to show an advertisement.
 */
using System;

namespace Client.Advertisements
{
    [Serializable]
    public enum AdvertisementShowResult
    {
        Finished,
        Skipped,
        Failed,
        Unavailable
    }
}
