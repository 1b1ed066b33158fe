/*
 * Document type codes, cast to int for Source_Document_Type_ID and @Doc_Type_ID.
 */
namespace TorraTia.Enums
{
    public enum SourceDocumentTypeE
    {
        SalesTransaction = 7,
        OnlineSalesTransaction = 31
    }
}
