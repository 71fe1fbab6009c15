/*
 * One WhatsApp message template.
 */
using SQLite;

namespace Zalsatra.Models
{
    public class whatsMessages
    {
        /// <summary>
        /// SQLite assigns Id on insert, so 0 marks an unstored template.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string message { get; set; }
    }
}
