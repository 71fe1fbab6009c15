/*
 * The single record of the Facebook step: when the user last declined it and when they signed in.
 */
using System;
using SQLite;

namespace Zalsatra.Models
{
    public class FaceLogged
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime lastDenieLogin { get; set; }
        public DateTime DtLoggedFace { get; set; }
    }
}
