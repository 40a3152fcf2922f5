namespace NoteLib
{
    /// <summary>
    /// One value per gateway class of NoteLib; the name is the class name that NoteFactory loads.
    /// </summary>
    public enum NoteType
    {
        ALY,
        DSPHYYYC,
        JTDSMSSEND,
        MWPTSEND,
        ROHEYUNXIN,
        SHANGWULINGHANG,
        TDDX,
        TencentCloud,
        YMAS,
        YUNMAS
    }
}
