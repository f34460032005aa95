/*
 * Declares an empty internal class with no fields or methods.
 */
namespace BrilaTro.DataProject
{
    class ConfirmRd01
    {
    }
}
