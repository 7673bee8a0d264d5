/*
 * Static, settable developer login defaults shared by the whole process, so a change is seen
 * everywhere.
 */
namespace Development
{
    public static class DeveloperInfo
    {
        public static string Username { get; set; } = "demo-user";
        public static string Password { get; set; } = "<PASSWORD>";
        public static string Email { get; set; } = "developer@mail.example";
    }
}
