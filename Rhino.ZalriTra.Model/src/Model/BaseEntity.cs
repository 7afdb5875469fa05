/*
 * Empty abstract base with no members; several entity classes derive from it so they share one
 * common type.
 */
namespace Rhino.ZalriTra.Model
{
    public abstract class BaseEntity
    {

    }
}
