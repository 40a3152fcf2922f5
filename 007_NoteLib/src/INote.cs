namespace NoteLib
{
    /// <summary>
    /// What every SMS gateway offers; NoteFactory.CreateInstance hands one out by NoteBase.noteType.
    /// </summary>
    public interface INote
    {
        /// <summary>Keeps the account settings that Send, Sendsms and Inquire read.</summary>
        void SetNoteBase(NoteBase noteBase);

        bool Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg);

        bool Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg);

        bool Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg);
    }
}
