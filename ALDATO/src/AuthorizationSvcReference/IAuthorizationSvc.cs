namespace ALDATO.AuthorizationSvcReference {


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AuthorizationSvcReference.IAuthorizationSvc")]
    public interface IAuthorizationSvc {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/GetData", ReplyAction="http://tempuri.org/IAuthorizationSvc/GetDataResponse")]
        string GetData(int value);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/GetDataEx", ReplyAction="http://tempuri.org/IAuthorizationSvc/GetDataExResponse")]
        string GetDataEx(int int1, string str1, int int2, string str2);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/GetDataUsingDataContract", ReplyAction="http://tempuri.org/IAuthorizationSvc/GetDataUsingDataContractResponse")]
        ALDATO.AuthorizationSvcReference.CompositeType GetDataUsingDataContract(ALDATO.AuthorizationSvcReference.CompositeType composite);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/StoreNewRegKey", ReplyAction="http://tempuri.org/IAuthorizationSvc/StoreNewRegKeyResponse")]
        void StoreNewRegKey(string secret, string key, string name, string email);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/StoreNewRegKey2", ReplyAction="http://tempuri.org/IAuthorizationSvc/StoreNewRegKey2Response")]
        void StoreNewRegKey2(string secret, string key, string name, string email, int maxCoverPerRun);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/UpdateRegKey", ReplyAction="http://tempuri.org/IAuthorizationSvc/UpdateRegKeyResponse")]
        void UpdateRegKey(string secret, string key, string name, string email);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/UpdateRegKey2", ReplyAction="http://tempuri.org/IAuthorizationSvc/UpdateRegKey2Response")]
        void UpdateRegKey2(string secret, string key, string name, string email, int maxCoverPerRun);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/AddCredits", ReplyAction="http://tempuri.org/IAuthorizationSvc/AddCreditsResponse")]
        void AddCredits(string secret, string key, int credits, bool creditsAbsolute, string validationDate, string vendingContext);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/DeleteKey", ReplyAction="http://tempuri.org/IAuthorizationSvc/DeleteKeyResponse")]
        bool DeleteKey(string secret, string key);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/GetCreditsInfo", ReplyAction="http://tempuri.org/IAuthorizationSvc/GetCreditsInfoResponse")]
        bool GetCreditsInfo(out int credits, out System.DateTime validationDate, out string name, out string email, out System.DateTime creation, out System.DateTime usageStarted, out string firstVendingContext, string key);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/GetCreditsInfo2", ReplyAction="http://tempuri.org/IAuthorizationSvc/GetCreditsInfo2Response")]
        bool GetCreditsInfo2(out int credits, out System.DateTime validationDate, out string name, out string email, out System.DateTime creation, out System.DateTime usageStarted, out string firstVendingContext, out int maxCoverPerRun, string key);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/RegisterKey", ReplyAction="http://tempuri.org/IAuthorizationSvc/RegisterKeyResponse")]
        void RegisterKey(string key, string deviceUid);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/ClearDevices", ReplyAction="http://tempuri.org/IAuthorizationSvc/ClearDevicesResponse")]
        string[] ClearDevices(string secret, string key);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/JobStart", ReplyAction="http://tempuri.org/IAuthorizationSvc/JobStartResponse")]
        byte[] JobStart(ref int countItems, string key, string deviceUid);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/GetStatusInfo", ReplyAction="http://tempuri.org/IAuthorizationSvc/GetStatusInfoResponse")]
        byte[] GetStatusInfo(out string statusInfo, string key, string deviceUid);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAuthorizationSvc/JobDone", ReplyAction="http://tempuri.org/IAuthorizationSvc/JobDoneResponse")]
        void JobDone(int countItems, string key, string deviceUid);
    }
}
