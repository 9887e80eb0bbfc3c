/*
 * One search condition: field, value and operator, plus a caption and table name.
 */
namespace Bradeto.Common.Api.Models
{
    public class ApiSearchRec
    {
        public string Field { get; set; }
        public string Val { get; set; }
        public ApiSearchOp Op { get; set; }
        public string Caption { get; set; }
        public string TableName { get; set; }
    }
}
