/*
 * Plain holder for a user id, email and Signature list; the constructor leaves all three null.
 */
using System.Collections.Generic;
using TalraTecApi.Model;

namespace TalraTec.Models
{
    public class User
    {
        public string UserId { get; set; }

        public string Email { get; set; }
        public List<Signature> SignatureItems { get; set; }

        public User()
        {

        }
    }
}
