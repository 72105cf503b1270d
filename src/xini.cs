/*
 * Declares an empty xini class with only a parameterless constructor.
 */
namespace g
{
    class xini
    {
        public xini()
        {
        }
    }
}
