/*
 * Lists the document kinds; NovoService.Upload passes one to DocCode.GetCode.
 */
namespace EvneTra.Capture
{
    public enum DocumentType
    {   //Order seq as the W3 client,DO NOT modify
        Alle, Krankmeldung, Studienbescheinigung
    }
}
