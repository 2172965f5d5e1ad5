/*
 * Clerk record: an id, nullable user id, role and status, plus privilege, contact, gender, avatar,
 * employee number and password strings.
 */
namespace brivenor.Model
{
    public class Clerk
    {
        public long id { get; set; }
        public long? uid { get; set; }
        public string name { get; set; }
        public long? role { get; set; }
        public long? status { get; set; }
        public string privilege { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string gender { get; set; }
        public string avatar { get; set; }
        public string employee_number { get; set; }
        public string password { get; set; }
    }

}
