// A popup that MessageManager shows when its turn comes and it is ready.
public interface IMessage
{
	bool IsScreenActive { get; }

	void MessageSetup(MessageManager.MessageData pMsg);

	bool ReadyToDisplayMessage();

	void OnMessageManagerWillShow();

	void OnTestMessage(out object pMessageData);
}
