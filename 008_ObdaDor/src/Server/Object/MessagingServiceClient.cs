/// <summary>
/// Service contract and client for fetching the queued messages for an agent by its cunique, public
/// key and company identifier. The parameterless client constructor takes its endpoint from
/// configuration under IMessagingService.
/// </summary>
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IMessagingService")]
public interface IMessagingService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMessagingService/GetMessages", ReplyAction="http://tempuri.org/IMessagingService/GetMessagesResponse")]
    ObdaDor.Server.Object.MessageQueueObject[] GetMessages(string cunique, string publicKey, string companyIdentifier);
}

public class MessagingServiceClient : System.ServiceModel.ClientBase<IMessagingService>, IMessagingService {
    
    public MessagingServiceClient() {
    }
    
    public ObdaDor.Server.Object.MessageQueueObject[] GetMessages(string cunique, string publicKey, string companyIdentifier) {
        // Each call goes straight to the channel that ClientBase creates.
        return base.Channel.GetMessages(cunique, publicKey, companyIdentifier);
    }
}
