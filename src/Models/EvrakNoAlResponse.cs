/*
 * Holds a response with a success flag, a message and two numbers. IsSuccess and Message only read
 * Basarili and Mesaj back.
 */
namespace Sayim.Models
{
    public class EvrakNoAlResponse
    {
        public bool Basarili { get; set; }
        public string Mesaj { get; set; } = string.Empty;
        public int EvrakNo { get; set; }
        public int SatirNo { get; set; }
        
        public bool IsSuccess => Basarili;
        public string Message => Mesaj;
    }
}
