namespace ALDATO.AuthorizationSvcReference {


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AuthorizationSvcClient : System.ServiceModel.ClientBase<ALDATO.AuthorizationSvcReference.IAuthorizationSvc>, ALDATO.AuthorizationSvcReference.IAuthorizationSvc {
        
        public AuthorizationSvcClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public string GetData(int value) {
            return base.Channel.GetData(value);
        }
        
        public string GetDataEx(int int1, string str1, int int2, string str2) {
            return base.Channel.GetDataEx(int1, str1, int2, str2);
        }
        
        public ALDATO.AuthorizationSvcReference.CompositeType GetDataUsingDataContract(ALDATO.AuthorizationSvcReference.CompositeType composite) {
            return base.Channel.GetDataUsingDataContract(composite);
        }
        
        public void StoreNewRegKey(string secret, string key, string name, string email) {
            base.Channel.StoreNewRegKey(secret, key, name, email);
        }
        
        public void StoreNewRegKey2(string secret, string key, string name, string email, int maxCoverPerRun) {
            base.Channel.StoreNewRegKey2(secret, key, name, email, maxCoverPerRun);
        }
        
        public void UpdateRegKey(string secret, string key, string name, string email) {
            base.Channel.UpdateRegKey(secret, key, name, email);
        }
        
        public void UpdateRegKey2(string secret, string key, string name, string email, int maxCoverPerRun) {
            base.Channel.UpdateRegKey2(secret, key, name, email, maxCoverPerRun);
        }
        
        public void AddCredits(string secret, string key, int credits, bool creditsAbsolute, string validationDate, string vendingContext) {
            base.Channel.AddCredits(secret, key, credits, creditsAbsolute, validationDate, vendingContext);
        }
        
        public bool DeleteKey(string secret, string key) {
            return base.Channel.DeleteKey(secret, key);
        }
        
        public bool GetCreditsInfo(out int credits, out System.DateTime validationDate, out string name, out string email, out System.DateTime creation, out System.DateTime usageStarted, out string firstVendingContext, string key) {
            return base.Channel.GetCreditsInfo(out credits, out validationDate, out name, out email, out creation, out usageStarted, out firstVendingContext, key);
        }
        
        public bool GetCreditsInfo2(out int credits, out System.DateTime validationDate, out string name, out string email, out System.DateTime creation, out System.DateTime usageStarted, out string firstVendingContext, out int maxCoverPerRun, string key) {
            return base.Channel.GetCreditsInfo2(out credits, out validationDate, out name, out email, out creation, out usageStarted, out firstVendingContext, out maxCoverPerRun, key);
        }
        
        public void RegisterKey(string key, string deviceUid) {
            base.Channel.RegisterKey(key, deviceUid);
        }
        
        public string[] ClearDevices(string secret, string key) {
            return base.Channel.ClearDevices(secret, key);
        }
        
        public byte[] JobStart(ref int countItems, string key, string deviceUid) {
            return base.Channel.JobStart(ref countItems, key, deviceUid);
        }
        
        public byte[] GetStatusInfo(out string statusInfo, string key, string deviceUid) {
            return base.Channel.GetStatusInfo(out statusInfo, key, deviceUid);
        }
        
        public void JobDone(int countItems, string key, string deviceUid) {
            base.Channel.JobDone(countItems, key, deviceUid);
        }
    }
}
