/*
 * Empty classes implementing the two data reader factory interfaces, which declare no members.
 */
namespace Valnenix.Data.Sql
{
    public class DbSpecificDataReaderFactory : IDbSpecificDataReaderFactory
    {
    }

    public class DbTreatUnsupportedAsBinaryDataReaderFactory : IDbTreatUnsupportedAsBinaryDataReaderFactory
    {
    }
}
