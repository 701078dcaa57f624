/// <summary>
/// Service contract for sending one ReportData to the central server; SendData returns an int.
/// </summary>
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IReportService")]
public interface IReportService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IReportService/SendData", ReplyAction="http://tempuri.org/IReportService/SendDataResponse")]
    int SendData(ObdaDor.Server.Object.ReportData rptData);
}
