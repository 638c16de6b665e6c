/*
 * Defines an empty Sequence class with only a default constructor.
 */
namespace Document
{
    class Sequence
    {
        public Sequence()
        {
        }
    }
}
