/*
 * Holds one snapshot of a dock's reported settings and identity as 58 string properties, filled by
 * position through a single constructor. Every value, including flags, thresholds, ports and time
 * settings, stays a raw string, so any parsing or range checking falls to the code that reads or
 * writes it. The constructor does no validation, so null or empty arguments pass straight into the
 * matching properties, and the public setters let callers change any field later.
 */
using System;

namespace com.hp.siam.provider.sample.models
{
    /// <summary>
    /// This class only stores data and has no other behavior; it defines no equality members, so
    /// two instances with equal values still compare by reference.
    /// </summary>
    public class EtagInformation
    {
        /// <summary>
        /// Arguments are matched purely by position, and because every parameter is a string the
        /// compiler cannot catch two swapped values; keep the call sites in the same order as this
        /// signature when adding or removing a field.
        /// </summary>
        public EtagInformation(string _sn, string _mac, string _pn, string _fpv,
            string _bluetooth, string _wlancapability, string _nic, string _beacon,
            string _fwserver, string _timeserver, string _timeserverenable,
            string _timezone, string _timedst, string _wlanstamac, string _wlanapmac, string _wlanstaip,
            string _fwschedule, string _hexfile, string _certx, string _wlanmode, string _dockssid,
            string _dockssidpassword, string _rssi,
            string _routerssid, string _routerpassword, string _routeroption, string _routerpeapid, 
            string _routerpeappassword, string _routercert, string _routerclientkey,
            string _routerca, string _routerconnect, string _assettag, string _instadock,
            string _instadocktempmode, string _instadockthresholdwalkup, string _instadockthresholdproximity,
            string _instadockthresholdwalkaway, string _instadockdistance, string _instadocknotebookpoweron,
            string _instadockclear, string _instadockenable, string _enableadlr, string _enablepreempt, string _enableosd,
            string _enabledisplaymem, string _enablepcm, string _pcmdata, string _manager, string _ledbaseenable,
            string _ledpowerenable, string _proxyserverusername, string _proxyserverpassword, string _webproxyserver,
            string _webproxyport, string _Telemetry, string _wificlear, string _proxyenable)
        {
            // Each assignment stores one parameter in its property unchanged, so the property
            // holds exactly what the caller supplied, including null.
            this.SerialNumber = _sn;
            this.MACAddress = _mac;
            this.ProductName = _pn;
            this.FirmwarePackageVersion = _fpv;
            this.Bluetooth = _bluetooth;
            this.WlanCapability = _wlancapability;
            this.Nic = _nic;
            this.Beacon = _beacon;
            this.FWServer = _fwserver;
            this.TimeServer = _timeserver;
            this.TimeServerEnable = _timeserverenable;
            this.TimeZone = _timezone;
            this.TimeDst = _timedst;
            this.WLANSTAMAC = _wlanstamac;
            this.WLANAPMAC = _wlanapmac;
            this.WLANSTAIP = _wlanstaip;
            this.FWSchedule = _fwschedule;
            this.HexFile = _hexfile;
            this.Certx = _certx;
            this.WLANMode = _wlanmode;
            this.DockSSID = _dockssid;
            this.DockSSIDPassword = _dockssidpassword;
            this.RSSI = _rssi;
            this.RouterSsid = _routerssid;
            this.RouterPassword = _routerpassword;
            this.RouterOption = _routeroption;
            this.RouterPeapId = _routerpeapid;
            this.RouterPeapPassword = _routerpeappassword;
            this.RouterCert = _routercert;
            this.RouterClientKey = _routerclientkey;
            this.RouterCA = _routerca;
            this.RouterConnect = _routerconnect;
            this.AssetTag = _assettag;
            this.InstaDock = _instadock;
            this.InstaDockTempMode = _instadocktempmode;
            this.InstaDockThresholdWalkup = _instadockthresholdwalkup;
            this.InstaDockThresholdProximity = _instadockthresholdproximity;
            this.InstaDockThresholdWalkaway = _instadockthresholdwalkaway;
            this.InstaDockDistance = _instadockdistance;
            this.InstaDockNotebookPowerOn = _instadocknotebookpoweron;
            // The signature lists the clear argument before the enable argument, while these two
            // lines assign enable first; the mapping is by name, so callers must still pass clear
            // and then enable by position.
            this.InstaDockEnable = _instadockenable;
            this.InstaDock_Clear = _instadockclear;
            this.EnableADLR = _enableadlr;
            this.EnablePreempt = _enablepreempt;
            this.EnableOSD = _enableosd;
            this.EnableDisplayMem = _enabledisplaymem;
            this.EnablePCM = _enablepcm;
            this.PCMData = _pcmdata;
            this.Manager = _manager;
            this.LEDBaseEnable = _ledbaseenable;
            this.LEDPowerEnable = _ledpowerenable;
            this.ProxyServerUsername = _proxyserverusername;
            this.ProxyServerPassword = _proxyserverpassword;
            this.WebProxyServer = _webproxyserver;
            this.WebProxyPort = _webproxyport;
            // The _Telemetry argument is stored in TelemetryEnable, so searching for a property
            // named Telemetry will not find it.
            this.TelemetryEnable = _Telemetry;
            this.WifiClear = _wificlear;
            this.ProxyEnable = _proxyenable;
        }

        #region Properties

        /// <summary>
        /// Every property is an auto-implemented string with a public getter and setter, so no
        /// property raises change notifications or checks its input.
        /// </summary>
        public string SerialNumber { get; set; }

        public string MACAddress { get; set; }

        public string ProductName { get; set; }

        public string FirmwarePackageVersion { get; set; }

        public string Bluetooth { get; set; }

        public string WlanCapability { get; set; }

        public string Nic { get; set; }

        public string Beacon { get; set; }

        public string FWServer { get; set; }

        public string TimeServer { get; set; }

        /// <summary>
        /// Enable-style fields such as this one are strings rather than booleans; code that
        /// compares them must decide how to treat null, empty or differently cased text, because
        /// nothing here normalizes it.
        /// </summary>
        public string TimeServerEnable { get; set; }

        public string TimeZone { get; set; }

        public string TimeDst { get; set; }

        public string WLANSTAMAC { get; set; }

        public string WLANAPMAC { get; set; }

        public string WLANSTAIP { get; set; }

        public string FWSchedule { get; set; }

        public string HexFile { get; set; }

        public string Certx { get; set; }

        public string WLANMode { get; set; }

        public string DockSSID { get; set; }

        /// <summary>
        /// Password, key and certificate fields are kept exactly as passed in, as plain strings,
        /// for as long as the object lives.
        /// </summary>
        public string DockSSIDPassword { get; set; }

        public string RSSI { get; set; }

        public string RouterSsid { get; set; }

        public string RouterPassword { get; set; }

        public string RouterOption { get; set; }

        public string RouterPeapId { get; set; }

        public string RouterPeapPassword { get; set; }

        public string RouterCert { get; set; }

        public string RouterClientKey { get; set; }

        public string RouterCA { get; set; }

        public string RouterConnect { get; set; }

        public string AssetTag { get; set; }

        public string InstaDock { get; set; }

        public string InstaDockTempMode { get; set; }

        /// <summary>
        /// Threshold and distance values arrive as text; a caller that needs a number must parse
        /// them, for example turning "30" into 30, and must handle text that does not parse.
        /// </summary>
        public string InstaDockThresholdWalkup { get; set; }

        public string InstaDockThresholdProximity { get; set; }

        public string InstaDockThresholdWalkaway { get; set; }

        public string InstaDockDistance { get; set; }

        public string InstaDockNotebookPowerOn { get; set; }

        public string InstaDockEnable { get; set; }

        public string InstaDock_Clear { get; set; }

        public string EnableADLR { get; set; }

        public string EnablePreempt { get; set; }

        public string EnableOSD { get; set; }

        public string EnableDisplayMem { get; set; }

        public string EnablePCM { get; set; }

        public string PCMData { get; set; }

        public string Manager { get; set; }

        public string LEDBaseEnable { get; set; }

        public string LEDPowerEnable { get; set; }

        public string ProxyServerUsername { get; set; }

        public string ProxyServerPassword { get; set; }

        public string WebProxyServer { get; set; }

        /// <summary>
        /// The port is text as well, so a value such as "8080" has to be converted before it can be
        /// used as a number.
        /// </summary>
        public string WebProxyPort { get; set; }

        public string TelemetryEnable { get; set; }

        public string WifiClear { get; set; }

        public string ProxyEnable { get; set; }

        #endregion
    }
}
