/*
 * Three-way request outcome; None is the default value 0.
 */
namespace PondUpLoader.Class.Request
{
    public enum ResultStat
    {
        None,
        Success,
        Fail
    }
}
