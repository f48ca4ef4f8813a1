using UnityEngine;
using Assets.Scripts.Naurasha;

public class NCLSendFeedback : SendFeedbackHome
{
    //сообщение, которое отображается, при удачной отправки (оно в файле locale_authorization)
    private const string SUCCESS_SENT_MESSAGE = "authorization_label_109";

    protected override void Subscribe()
    {}

    public override void SendMessage()
    {
        if (!TryPrepareToSend()) return;
        ProcessSending();
    }

    protected override MessageRequest CreateMessageRequest()
    {
        //подготовить к отправляемому запросу
        MessageRequest messageRequest = new MessageRequest()
        {
            subject = "Отзыв",
            body = _body.text,
            email = _email.text
        };
        return messageRequest;
    }

    protected override void OnSendMessageSuccess(BaseResponse responce)
    {
        //выключить индикатор загрузки в NCL проекте, т.к. в WelreRex его нельзя выключить отдельно
        LoadingProgress.isOn = false;
        LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_SENT_MESSAGE, 3, true);
        ClearInvolvedFields();
        // Fields are cleared before onSend, so listeners see empty inputs.
        onSend?.Invoke();
    }

    protected override void OnSendMessageFailed(BaseResponse noOk, ResponseParser.BadResponseStatus status)
    {
        //выключить индикатор загрузки в NCL проекте, т.к. в WelreRex его нельзя выключить отдельно
        LoadingProgress.isOn = false;
    }

    protected override GameObject GetNoInternetWindow()
    {
        // Null means no no-internet window is shown for this project.
        return null;
    }
}
