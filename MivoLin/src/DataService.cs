#pragma warning disable 1591

    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DataServicesReturn))]
    public class DataService : System.Web.Services.Protocols.HttpGetClientProtocol {
        
        private System.Threading.SendOrPostCallback RegisterUserAddressOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterUserZipOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestProgramDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestProgramData2OperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestLineupDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestProvidersZipOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestLineupData2OperationCompleted;
        
        private System.Threading.SendOrPostCallback TestRegisterUserHouseholdOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestRegisterUserZipOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestRequestProgramDataHouseholdLevelOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestRequestLineupDataZipLevelOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestRequestProgramDataZipLevelOperationCompleted;


        /// <remarks/>
        public event RegisterUserAddressCompletedEventHandler RegisterUserAddressCompleted;
        
        /// <remarks/>
        public event RegisterUserZipCompletedEventHandler RegisterUserZipCompleted;
        
        /// <remarks/>
        public event RequestProgramDataCompletedEventHandler RequestProgramDataCompleted;
        
        /// <remarks/>
        public event RequestProgramData2CompletedEventHandler RequestProgramData2Completed;
        
        /// <remarks/>
        public event RequestLineupDataCompletedEventHandler RequestLineupDataCompleted;
        
        /// <remarks/>
        public event RequestProvidersZipCompletedEventHandler RequestProvidersZipCompleted;
        
        /// <remarks/>
        public event RequestLineupData2CompletedEventHandler RequestLineupData2Completed;
        
        /// <remarks/>
        public event TestRegisterUserHouseholdCompletedEventHandler TestRegisterUserHouseholdCompleted;
        
        /// <remarks/>
        public event TestRegisterUserZipCompletedEventHandler TestRegisterUserZipCompleted;
        
        /// <remarks/>
        public event TestRequestProgramDataHouseholdLevelCompletedEventHandler TestRequestProgramDataHouseholdLevelCompleted;
        
        /// <remarks/>
        public event TestRequestLineupDataZipLevelCompletedEventHandler TestRequestLineupDataZipLevelCompleted;
        
        /// <remarks/>
        public event TestRequestProgramDataZipLevelCompletedEventHandler TestRequestProgramDataZipLevelCompleted;
        
        /// <remarks/>
        public DataService() {
            this.Url = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/TitanTVServiceUrl", "http://data.titantv.com/dataservice.asmx");
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProviderCollection RegisterUserAddress(string UUID, string StreetAddress, string City, string State, string Zip, string Plus4) {
            return ((ProviderCollection)(this.Invoke("RegisterUserAddress", (this.Url + "/RegisterUserAddress"), new object[] {
                        UUID,
                        StreetAddress,
                        City,
                        State,
                        Zip,
                        Plus4})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRegisterUserAddress(string UUID, string StreetAddress, string City, string State, string Zip, string Plus4, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterUserAddress", (this.Url + "/RegisterUserAddress"), new object[] {
                        UUID,
                        StreetAddress,
                        City,
                        State,
                        Zip,
                        Plus4}, callback, asyncState);
        }
        
        /// <remarks/>
        public ProviderCollection EndRegisterUserAddress(System.IAsyncResult asyncResult) {
            return ((ProviderCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void RegisterUserAddressAsync(string UUID, string StreetAddress, string City, string State, string Zip, string Plus4) {
            this.RegisterUserAddressAsync(UUID, StreetAddress, City, State, Zip, Plus4, null);
        }
        
        /// <remarks/>
        public void RegisterUserAddressAsync(string UUID, string StreetAddress, string City, string State, string Zip, string Plus4, object userState) {
            if ((this.RegisterUserAddressOperationCompleted == null)) {
                this.RegisterUserAddressOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterUserAddressOperationCompleted);
            }
            this.InvokeAsync("RegisterUserAddress", (this.Url + "/RegisterUserAddress"), new object[] {
                        UUID,
                        StreetAddress,
                        City,
                        State,
                        Zip,
                        Plus4}, this.RegisterUserAddressOperationCompleted, userState);
        }
        
        private void OnRegisterUserAddressOperationCompleted(object arg) {
            if ((this.RegisterUserAddressCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterUserAddressCompleted(this, new RegisterUserAddressCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProviderCollection RegisterUserZip(string UUID, string Zip) {
            return ((ProviderCollection)(this.Invoke("RegisterUserZip", (this.Url + "/RegisterUserZip"), new object[] {
                        UUID,
                        Zip})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRegisterUserZip(string UUID, string Zip, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterUserZip", (this.Url + "/RegisterUserZip"), new object[] {
                        UUID,
                        Zip}, callback, asyncState);
        }
        
        /// <remarks/>
        public ProviderCollection EndRegisterUserZip(System.IAsyncResult asyncResult) {
            return ((ProviderCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void RegisterUserZipAsync(string UUID, string Zip) {
            this.RegisterUserZipAsync(UUID, Zip, null);
        }
        
        /// <remarks/>
        public void RegisterUserZipAsync(string UUID, string Zip, object userState) {
            if ((this.RegisterUserZipOperationCompleted == null)) {
                this.RegisterUserZipOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterUserZipOperationCompleted);
            }
            this.InvokeAsync("RegisterUserZip", (this.Url + "/RegisterUserZip"), new object[] {
                        UUID,
                        Zip}, this.RegisterUserZipOperationCompleted, userState);
        }
        
        private void OnRegisterUserZipOperationCompleted(object arg) {
            if ((this.RegisterUserZipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterUserZipCompleted(this, new RegisterUserZipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProgramDataCollection RequestProgramData(string UUID, string ProviderId, string DaysRequested) {
            return ((ProgramDataCollection)(this.Invoke("RequestProgramData", (this.Url + "/RequestProgramData"), new object[] {
                        UUID,
                        ProviderId,
                        DaysRequested})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRequestProgramData(string UUID, string ProviderId, string DaysRequested, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestProgramData", (this.Url + "/RequestProgramData"), new object[] {
                        UUID,
                        ProviderId,
                        DaysRequested}, callback, asyncState);
        }
        
        /// <remarks/>
        public ProgramDataCollection EndRequestProgramData(System.IAsyncResult asyncResult) {
            return ((ProgramDataCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void RequestProgramDataAsync(string UUID, string ProviderId, string DaysRequested) {
            this.RequestProgramDataAsync(UUID, ProviderId, DaysRequested, null);
        }
        
        /// <remarks/>
        public void RequestProgramDataAsync(string UUID, string ProviderId, string DaysRequested, object userState) {
            if ((this.RequestProgramDataOperationCompleted == null)) {
                this.RequestProgramDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestProgramDataOperationCompleted);
            }
            this.InvokeAsync("RequestProgramData", (this.Url + "/RequestProgramData"), new object[] {
                        UUID,
                        ProviderId,
                        DaysRequested}, this.RequestProgramDataOperationCompleted, userState);
        }
        
        private void OnRequestProgramDataOperationCompleted(object arg) {
            if ((this.RequestProgramDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestProgramDataCompleted(this, new RequestProgramDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProgramDataCollection RequestProgramData2(string UUID, string ProviderId, string DaysRequested, string UTCStartTime) {
            return ((ProgramDataCollection)(this.Invoke("RequestProgramData2", (this.Url + "/RequestProgramData2"), new object[] {
                        UUID,
                        ProviderId,
                        DaysRequested,
                        UTCStartTime})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRequestProgramData2(string UUID, string ProviderId, string DaysRequested, string UTCStartTime, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestProgramData2", (this.Url + "/RequestProgramData2"), new object[] {
                        UUID,
                        ProviderId,
                        DaysRequested,
                        UTCStartTime}, callback, asyncState);
        }
        
        /// <remarks/>
        public ProgramDataCollection EndRequestProgramData2(System.IAsyncResult asyncResult) {
            return ((ProgramDataCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void RequestProgramData2Async(string UUID, string ProviderId, string DaysRequested, string UTCStartTime) {
            this.RequestProgramData2Async(UUID, ProviderId, DaysRequested, UTCStartTime, null);
        }
        
        /// <remarks/>
        public void RequestProgramData2Async(string UUID, string ProviderId, string DaysRequested, string UTCStartTime, object userState) {
            if ((this.RequestProgramData2OperationCompleted == null)) {
                this.RequestProgramData2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestProgramData2OperationCompleted);
            }
            this.InvokeAsync("RequestProgramData2", (this.Url + "/RequestProgramData2"), new object[] {
                        UUID,
                        ProviderId,
                        DaysRequested,
                        UTCStartTime}, this.RequestProgramData2OperationCompleted, userState);
        }
        
        private void OnRequestProgramData2OperationCompleted(object arg) {
            if ((this.RequestProgramData2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestProgramData2Completed(this, new RequestProgramData2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public StationCollection RequestLineupData(string UUID, string ProviderId) {
            return ((StationCollection)(this.Invoke("RequestLineupData", (this.Url + "/RequestLineupData"), new object[] {
                        UUID,
                        ProviderId})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRequestLineupData(string UUID, string ProviderId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestLineupData", (this.Url + "/RequestLineupData"), new object[] {
                        UUID,
                        ProviderId}, callback, asyncState);
        }
        
        /// <remarks/>
        public StationCollection EndRequestLineupData(System.IAsyncResult asyncResult) {
            return ((StationCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void RequestLineupDataAsync(string UUID, string ProviderId) {
            this.RequestLineupDataAsync(UUID, ProviderId, null);
        }
        
        /// <remarks/>
        public void RequestLineupDataAsync(string UUID, string ProviderId, object userState) {
            if ((this.RequestLineupDataOperationCompleted == null)) {
                this.RequestLineupDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestLineupDataOperationCompleted);
            }
            this.InvokeAsync("RequestLineupData", (this.Url + "/RequestLineupData"), new object[] {
                        UUID,
                        ProviderId}, this.RequestLineupDataOperationCompleted, userState);
        }
        
        private void OnRequestLineupDataOperationCompleted(object arg) {
            if ((this.RequestLineupDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestLineupDataCompleted(this, new RequestLineupDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProviderCollection RequestProvidersZip(string VendorId, string Zip) {
            return ((ProviderCollection)(this.Invoke("RequestProvidersZip", (this.Url + "/RequestProvidersZip"), new object[] {
                        VendorId,
                        Zip})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRequestProvidersZip(string VendorId, string Zip, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestProvidersZip", (this.Url + "/RequestProvidersZip"), new object[] {
                        VendorId,
                        Zip}, callback, asyncState);
        }
        
        /// <remarks/>
        public ProviderCollection EndRequestProvidersZip(System.IAsyncResult asyncResult) {
            return ((ProviderCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void RequestProvidersZipAsync(string VendorId, string Zip) {
            this.RequestProvidersZipAsync(VendorId, Zip, null);
        }
        
        /// <remarks/>
        public void RequestProvidersZipAsync(string VendorId, string Zip, object userState) {
            if ((this.RequestProvidersZipOperationCompleted == null)) {
                this.RequestProvidersZipOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestProvidersZipOperationCompleted);
            }
            this.InvokeAsync("RequestProvidersZip", (this.Url + "/RequestProvidersZip"), new object[] {
                        VendorId,
                        Zip}, this.RequestProvidersZipOperationCompleted, userState);
        }
        
        private void OnRequestProvidersZipOperationCompleted(object arg) {
            if ((this.RequestProvidersZipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestProvidersZipCompleted(this, new RequestProvidersZipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public StationCollection RequestLineupData2(string VendorId, string ProviderId) {
            return ((StationCollection)(this.Invoke("RequestLineupData2", (this.Url + "/RequestLineupData2"), new object[] {
                        VendorId,
                        ProviderId})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRequestLineupData2(string VendorId, string ProviderId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestLineupData2", (this.Url + "/RequestLineupData2"), new object[] {
                        VendorId,
                        ProviderId}, callback, asyncState);
        }
        
        /// <remarks/>
        public StationCollection EndRequestLineupData2(System.IAsyncResult asyncResult) {
            return ((StationCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void RequestLineupData2Async(string VendorId, string ProviderId) {
            this.RequestLineupData2Async(VendorId, ProviderId, null);
        }
        
        /// <remarks/>
        public void RequestLineupData2Async(string VendorId, string ProviderId, object userState) {
            if ((this.RequestLineupData2OperationCompleted == null)) {
                this.RequestLineupData2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestLineupData2OperationCompleted);
            }
            this.InvokeAsync("RequestLineupData2", (this.Url + "/RequestLineupData2"), new object[] {
                        VendorId,
                        ProviderId}, this.RequestLineupData2OperationCompleted, userState);
        }
        
        private void OnRequestLineupData2OperationCompleted(object arg) {
            if ((this.RequestLineupData2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestLineupData2Completed(this, new RequestLineupData2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProviderCollection TestRegisterUserHousehold() {
            return ((ProviderCollection)(this.Invoke("TestRegisterUserHousehold", (this.Url + "/TestRegisterUserHousehold"), new object[0])));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTestRegisterUserHousehold(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestRegisterUserHousehold", (this.Url + "/TestRegisterUserHousehold"), new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public ProviderCollection EndTestRegisterUserHousehold(System.IAsyncResult asyncResult) {
            return ((ProviderCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void TestRegisterUserHouseholdAsync() {
            this.TestRegisterUserHouseholdAsync(null);
        }
        
        /// <remarks/>
        public void TestRegisterUserHouseholdAsync(object userState) {
            if ((this.TestRegisterUserHouseholdOperationCompleted == null)) {
                this.TestRegisterUserHouseholdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestRegisterUserHouseholdOperationCompleted);
            }
            this.InvokeAsync("TestRegisterUserHousehold", (this.Url + "/TestRegisterUserHousehold"), new object[0], this.TestRegisterUserHouseholdOperationCompleted, userState);
        }
        
        private void OnTestRegisterUserHouseholdOperationCompleted(object arg) {
            if ((this.TestRegisterUserHouseholdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestRegisterUserHouseholdCompleted(this, new TestRegisterUserHouseholdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProviderCollection TestRegisterUserZip() {
            return ((ProviderCollection)(this.Invoke("TestRegisterUserZip", (this.Url + "/TestRegisterUserZip"), new object[0])));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTestRegisterUserZip(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestRegisterUserZip", (this.Url + "/TestRegisterUserZip"), new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public ProviderCollection EndTestRegisterUserZip(System.IAsyncResult asyncResult) {
            return ((ProviderCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void TestRegisterUserZipAsync() {
            this.TestRegisterUserZipAsync(null);
        }
        
        /// <remarks/>
        public void TestRegisterUserZipAsync(object userState) {
            if ((this.TestRegisterUserZipOperationCompleted == null)) {
                this.TestRegisterUserZipOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestRegisterUserZipOperationCompleted);
            }
            this.InvokeAsync("TestRegisterUserZip", (this.Url + "/TestRegisterUserZip"), new object[0], this.TestRegisterUserZipOperationCompleted, userState);
        }
        
        private void OnTestRegisterUserZipOperationCompleted(object arg) {
            if ((this.TestRegisterUserZipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestRegisterUserZipCompleted(this, new TestRegisterUserZipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProgramDataCollection TestRequestProgramDataHouseholdLevel(string provider_type) {
            return ((ProgramDataCollection)(this.Invoke("TestRequestProgramDataHouseholdLevel", (this.Url + "/TestRequestProgramDataHouseholdLevel"), new object[] {
                        provider_type})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTestRequestProgramDataHouseholdLevel(string provider_type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestRequestProgramDataHouseholdLevel", (this.Url + "/TestRequestProgramDataHouseholdLevel"), new object[] {
                        provider_type}, callback, asyncState);
        }
        
        /// <remarks/>
        public ProgramDataCollection EndTestRequestProgramDataHouseholdLevel(System.IAsyncResult asyncResult) {
            return ((ProgramDataCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void TestRequestProgramDataHouseholdLevelAsync(string provider_type) {
            this.TestRequestProgramDataHouseholdLevelAsync(provider_type, null);
        }
        
        /// <remarks/>
        public void TestRequestProgramDataHouseholdLevelAsync(string provider_type, object userState) {
            if ((this.TestRequestProgramDataHouseholdLevelOperationCompleted == null)) {
                this.TestRequestProgramDataHouseholdLevelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestRequestProgramDataHouseholdLevelOperationCompleted);
            }
            this.InvokeAsync("TestRequestProgramDataHouseholdLevel", (this.Url + "/TestRequestProgramDataHouseholdLevel"), new object[] {
                        provider_type}, this.TestRequestProgramDataHouseholdLevelOperationCompleted, userState);
        }
        
        private void OnTestRequestProgramDataHouseholdLevelOperationCompleted(object arg) {
            if ((this.TestRequestProgramDataHouseholdLevelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestRequestProgramDataHouseholdLevelCompleted(this, new TestRequestProgramDataHouseholdLevelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public StationCollection TestRequestLineupDataZipLevel(string provider_type) {
            return ((StationCollection)(this.Invoke("TestRequestLineupDataZipLevel", (this.Url + "/TestRequestLineupDataZipLevel"), new object[] {
                        provider_type})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTestRequestLineupDataZipLevel(string provider_type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestRequestLineupDataZipLevel", (this.Url + "/TestRequestLineupDataZipLevel"), new object[] {
                        provider_type}, callback, asyncState);
        }
        
        /// <remarks/>
        public StationCollection EndTestRequestLineupDataZipLevel(System.IAsyncResult asyncResult) {
            return ((StationCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void TestRequestLineupDataZipLevelAsync(string provider_type) {
            this.TestRequestLineupDataZipLevelAsync(provider_type, null);
        }
        
        /// <remarks/>
        public void TestRequestLineupDataZipLevelAsync(string provider_type, object userState) {
            if ((this.TestRequestLineupDataZipLevelOperationCompleted == null)) {
                this.TestRequestLineupDataZipLevelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestRequestLineupDataZipLevelOperationCompleted);
            }
            this.InvokeAsync("TestRequestLineupDataZipLevel", (this.Url + "/TestRequestLineupDataZipLevel"), new object[] {
                        provider_type}, this.TestRequestLineupDataZipLevelOperationCompleted, userState);
        }
        
        private void OnTestRequestLineupDataZipLevelOperationCompleted(object arg) {
            if ((this.TestRequestLineupDataZipLevelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestRequestLineupDataZipLevelCompleted(this, new TestRequestLineupDataZipLevelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.HttpMethodAttribute(typeof(System.Web.Services.Protocols.XmlReturnReader), typeof(System.Web.Services.Protocols.UrlParameterWriter))]
        public ProgramDataCollection TestRequestProgramDataZipLevel(string provider_type) {
            return ((ProgramDataCollection)(this.Invoke("TestRequestProgramDataZipLevel", (this.Url + "/TestRequestProgramDataZipLevel"), new object[] {
                        provider_type})));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTestRequestProgramDataZipLevel(string provider_type, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestRequestProgramDataZipLevel", (this.Url + "/TestRequestProgramDataZipLevel"), new object[] {
                        provider_type}, callback, asyncState);
        }
        
        /// <remarks/>
        public ProgramDataCollection EndTestRequestProgramDataZipLevel(System.IAsyncResult asyncResult) {
            return ((ProgramDataCollection)(this.EndInvoke(asyncResult)));
        }
        
        /// <remarks/>
        public void TestRequestProgramDataZipLevelAsync(string provider_type) {
            this.TestRequestProgramDataZipLevelAsync(provider_type, null);
        }
        
        /// <remarks/>
        public void TestRequestProgramDataZipLevelAsync(string provider_type, object userState) {
            if ((this.TestRequestProgramDataZipLevelOperationCompleted == null)) {
                this.TestRequestProgramDataZipLevelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestRequestProgramDataZipLevelOperationCompleted);
            }
            this.InvokeAsync("TestRequestProgramDataZipLevel", (this.Url + "/TestRequestProgramDataZipLevel"), new object[] {
                        provider_type}, this.TestRequestProgramDataZipLevelOperationCompleted, userState);
        }
        
        private void OnTestRequestProgramDataZipLevelOperationCompleted(object arg) {
            if ((this.TestRequestProgramDataZipLevelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestRequestProgramDataZipLevelCompleted(this, new TestRequestProgramDataZipLevelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }

#pragma warning restore 1591
