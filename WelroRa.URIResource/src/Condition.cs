/*
 * Declares an internal enum of five named values, numbered zero through four.
 */
namespace WelroRa.URIResource
{
    internal enum Condition
    {
        InArray = 0,
        InObject = 1,
        NotAProperty = 2,
        Property = 3,
        Value = 4
    }
}
