/*
 * Creates, by reflection, the NoteLib class named by noteBase.noteType.ToString(), then hands it
 * the NoteBase before returning it.
 */
using System;

namespace NoteLib
{
    public class NoteFactory
    {
        public static INote CreateInstance(NoteBase noteBase)
        {
            Type type = Type.GetType("NoteLib." + noteBase.noteType.ToString(), true);
            INote INote = Activator.CreateInstance(type) as INote;
            INote.SetNoteBase(noteBase);
            return INote;


        }
    }
}
