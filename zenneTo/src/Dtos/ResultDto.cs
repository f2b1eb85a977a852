/*
 * A reply record with two strings, Result and Result2.
 */
namespace zenneTo.Dtos
{
    public class ResultDto
    {
        public string Result { get; set; }
        public string Result2 { get; set; }
    }
}
