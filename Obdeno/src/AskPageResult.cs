/*
 * Outcome of a permission ask page: the user grants now or postpones.
 */
namespace Obdeno
{
    public enum AskPageResult
    {
        GRANT,
        POSTPONE
    }
}
