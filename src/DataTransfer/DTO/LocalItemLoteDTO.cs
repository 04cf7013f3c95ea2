/*
 * Names one location, item and lot combination by their keys.
 */
namespace DataTransfer.DTO
{
    public class LocalItemLoteDTO
    {
        public int IdLocal { get; set; }
        public int IdItem { get; set; }
        public string NumeroDoLote { get; set; }
    }
}
