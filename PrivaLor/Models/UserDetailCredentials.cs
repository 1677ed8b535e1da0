/*
 * Maps a user record's id, username, password and name to and from JSON fields through
 * Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace PrivaLor.Models
{
    public class UserDetailCredentials
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    } // EOF UserDetailCredentials
}
