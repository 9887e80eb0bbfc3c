/*
 * Comparison operators for search conditions, plus And/Or joiners for combining them; the
 * numbering skips 8.
 */
namespace Bradeto.Common.Api.Models
{
    public enum ApiSearchOp { 
        Equals = 0
        , Starts_With = 1
        , In = 2
        , Not_Equal = 3
        , Greater_Equal = 4
        , Greater_Than = 5
        , Less_Equal = 6
        , Less_Than = 7
        , Contains = 9
        , Like = 10
        , Ends_Width =11
    }

    public enum ApiSearchOpEx { And = 0, Or = 1 }
}
