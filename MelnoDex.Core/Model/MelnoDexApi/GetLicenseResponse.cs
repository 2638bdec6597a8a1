/*
 * Models a license request reply and its failure path. GetLicenseResponse holds success, status,
 * message, license and device data. LicenseStatus collects status strings that Status can be
 * compared against. Device pairs an id with details. LicenseException carries a reply together
 * with the VideoItem it concerned.
 */
using System;
using System.Collections.Generic;

namespace MelnoDex.Core.Model.MelnoDexApi
{
    public class GetLicenseResponse
    {
        public GetLicenseResponse()
        {
            // Devices starts as an empty list so iteration needs no null check, though the public
            // setter can still put null there.
            Devices = new List<Device>();
        }

        public int? AtawadProgramId { get; set; }

        public string DeviceKey { get; set; }

        public int? DeviceId { get; set; }

        public List<Device> Devices { get; set; }

        public int ChangesLeftCount { get; set; }

        public bool IsSuccess { get; set; }

        public string License { get; set; }

        public string Message { get; set; }

        public DateTime NextChange { get; set; }

        public string Status { get; set; }
    }

    public class LicenseStatus
    {
        public const string TOO_MANY_DEVICES_STATUS = "ADD_DEVICE_TOO_MANY_DEVICES";
        public const string NO_FRENCH_IP_STATUS = "NO_FRENCH_IP";
        public const string NO_PORN_STATUS = "NO_PORN_ABO";
        public const string NO_DEVICE_ID_STATUS = "NO_DEVICE_ID";
        public const string NO_PROXY_STATUS = "NO_PROXY";
        public const string UNKNOWN_MOVIE_STATUS = "UNKNOWN_MOVIE";
        public const string UNKNOWN_DEVICE_STATUS = "UNKNOWN_DEVICE";
        public const string NOT_A_SUBSCRIBER_STATUS = "NOT_A_SUBSCRIBER";
        public const string ALREADY_IN_USE_STATUS = "ALREADY_IN_USE";
    }

    public class Device
    {
        public string Id { get; set; }
        
        public string Details { get; set; }
    }

    public class LicenseException : Exception
    {
        /// <summary>
        /// The base Exception constructor gets no message, so Message holds the framework's default
        /// text and the details must be read from LicenseResponse.
        /// </summary>
        public LicenseException(GetLicenseResponse licenseResponse, VideoItem videoItem)
        {
            LicenseResponse = licenseResponse;
            VideoItem = videoItem;
        }

        public GetLicenseResponse LicenseResponse { get; set; }

        public VideoItem VideoItem { get; private set; }
    }
}
