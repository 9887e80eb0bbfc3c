// Part of the cloud services' stand-in server: the one user account of a service (id, name, e-mail), kept as
// account.json beside that service's files and made on first use.
using System.Security.Cryptography;
using System.Text.Json;

namespace CloudStandIn;

public sealed class Account
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public DateTime Created { get; set; }

    private static readonly object Gate = new();

    public static Account Load(string dir)
    {
        string file = Path.Combine(dir, "account.json");
        lock (Gate)
        {
            if (File.Exists(file)) return JsonSerializer.Deserialize<Account>(File.ReadAllText(file));
            Directory.CreateDirectory(dir);
            var a = new Account
            {
                Id = (RandomNumberGenerator.GetInt32(10_000_000, 99_999_999)).ToString(),
                Name = Environment.GetEnvironmentVariable("CLOUD_STANDIN_USER_NAME") ?? "Test User",
                Email = Environment.GetEnvironmentVariable("CLOUD_STANDIN_USER_EMAIL") ?? "test.user@example.com",
                Created = DateTime.UtcNow
            };
            File.WriteAllText(file, JsonSerializer.Serialize(a));
            return a;
        }
    }

    public string GivenName => Name.Split(' ')[0];
    public string Surname => Name.Contains(' ') ? Name.Substring(Name.IndexOf(' ') + 1) : "";
}
