/*
 * Holds the search result cap that a limit of zero falls back to.
 */
namespace AuthServer.Models
{
    public class SearchConstants
    {



        public SearchConstants()
        {

        }



        public static int MAX_LIMIT = 1000;
    }
}
