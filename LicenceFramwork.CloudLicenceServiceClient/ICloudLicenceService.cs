#pragma warning disable 1591

namespace LicenceFramwork.CloudLicenceServiceClient {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CloudLicenceServiceClient.ICloudLicenceService")]
    public interface ICloudLicenceService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/ValidateLicence", ReplyAction="http://tempuri.org/ICloudLicenceService/ValidateLicenceResponse")]
        TORTEZA.MailExaminerCommon.CloudLicenceParam ValidateLicence(string P_CustomerID, string p_CustEmailID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/AddUserList", ReplyAction="http://tempuri.org/ICloudLicenceService/AddUserListResponse")]
        TORTEZA.MailExaminerCommon.CloudLicenceParam AddUserList(string[] P_userlist, string P_CustomerID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/ChangeStatusOfRagisteredUser", ReplyAction="http://tempuri.org/ICloudLicenceService/ChangeStatusOfRagisteredUserResponse")]
        bool ChangeStatusOfRagisteredUser(string[] P_UserID, string P_customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/CheckifUserIsragisteredornot", ReplyAction="http://tempuri.org/ICloudLicenceService/CheckifUserIsragisteredornotResponse")]
        TORTEZA.MailExaminerCommon.Registereduserparam CheckifUserIsragisteredornot(string P_UserID, int p_productID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/AddnewClient", ReplyAction="http://tempuri.org/ICloudLicenceService/AddnewClientResponse")]
        bool AddnewClient(TORTEZA.MailExaminerCommon.CloudLicenceParam p_ClientInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/SearchClient", ReplyAction="http://tempuri.org/ICloudLicenceService/SearchClientResponse")]
        TORTEZA.MailExaminerCommon.CloudLicenceParam SearchClient(string p_Searchstring, bool ISemailID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/EditClientInfo", ReplyAction="http://tempuri.org/ICloudLicenceService/EditClientInfoResponse")]
        bool EditClientInfo(TORTEZA.MailExaminerCommon.CloudLicenceParam p_param);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/Replaceragistereduser", ReplyAction="http://tempuri.org/ICloudLicenceService/ReplaceragistereduserResponse")]
        TORTEZA.MailExaminerCommon.Registereduserparam[] Replaceragistereduser(string P_customerId, System.Collections.Generic.Dictionary<string, string> P_userdict);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/Editliccount", ReplyAction="http://tempuri.org/ICloudLicenceService/EditliccountResponse")]
        bool Editliccount(string p_userlic, string p_orderid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/RagisterUpdateUrl", ReplyAction="http://tempuri.org/ICloudLicenceService/RagisterUpdateUrlResponse")]
        bool RagisterUpdateUrl(int p_productid, string p_updateurl);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICloudLicenceService/GetProductList", ReplyAction="http://tempuri.org/ICloudLicenceService/GetProductListResponse")]
        System.Collections.Generic.Dictionary<string, int> GetProductList();
    }
}

#pragma warning restore 1591
