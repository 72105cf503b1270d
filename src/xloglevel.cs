/*
 * Gives the level written into each log line: info or error.
 */
namespace g
{
    enum xloglevel
    {
        info,
        error,
    }
}
