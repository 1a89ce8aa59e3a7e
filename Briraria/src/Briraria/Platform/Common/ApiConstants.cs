/*
 * Holds one shared string constant that is used as a property name.
 */
namespace Briraria.Platform.Common 
{
    public class ApiConstants
    {
        public const string FullTextScoreProperty = "_FtScore";
    }
}
