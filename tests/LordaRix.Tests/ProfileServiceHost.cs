using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.ProfileService.Models;
using IXVEVO.SupportAssistant.Engine.Utils;
using static LordaRix.Tests.LordaRixMachine;

namespace LordaRix.Tests
{
    /// <summary>
    /// The profile service stand-in (stubs/ProfileService) on a free port of localhost for one machine: its certificate
    /// made here (openssl) and trusted in the machine's HOME (cert-sync), its address in ProfileServiceURL.
    /// Dispose it before the machine.
    /// </summary>
    public sealed class ProfileServiceHost : IDisposable
    {
        private readonly Process service;
        private readonly string store;

        public ProfileServiceHost(LordaRixMachine machine, string apiKey)
        {
            string folder = Path.Combine(machine.Root, "profile-service");
            store = Path.Combine(folder, "store");
            Directory.CreateDirectory(folder);
            // The certificate is self-signed for localhost, valid one day, and unencrypted
            // (-nodes), so the service loads the key without a prompt.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=localhost -addext subjectAltName=DNS:localhost", folder, machine);
            // --user adds the certificate to the store under this machine's HOME, so only runs
            // given that HOME trust it.
            Run("cert-sync", "--user cert.pem", folder, machine);

            string script = Path.Combine(RepositoryRoot, "stubs", "ProfileService", "profile_service.py");
            // The service runs in folder, so the relative cert.pem, key.pem and store resolve
            // there.
            service = Start("python3", $"\"{script}\" --cert cert.pem --key key.pem --api-key \"{apiKey}\" --store store", folder, machine);
            // The first output line announces the address. It is null if the service exits before
            // printing.
            string listening = service.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The profile service did not start");
            // The rest of the line after "listening on " is taken as the URL.
            machine.SetValue(HKLM, @"SOFTWARE\IXVEVO\HPSATest", "ProfileServiceURL", listening.Substring("listening on ".Length));
            // no_proxy keeps calls to localhost off any proxy set in the environment.
            machine.Environment["no_proxy"] = "localhost";
        }

        /// <summary>The CacheDetails the service accepted.</summary>
        public CacheInterchange[] Stored => Directory.Exists(store)
            ? Directory.GetFiles(store, "*.json").Select(f => SerializeUtil.Deserialize<CacheInterchange>(File.ReadAllText(f))).ToArray()
            : new CacheInterchange[0];

        /// <summary>Runs a program with the machine's HOME and registry to its end; one that fails throws.</summary>
        public static void Run(string program, string arguments, string folder, LordaRixMachine machine)
        {
            using (Process process = Start(program, arguments, folder, machine))
            {
                // All output is read before WaitForExit, so a full pipe can't block the child.
                // Only stdout goes into the error message.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " failed: " + output);
                }
            }
        }

        private static Process Start(string program, string arguments, string folder, LordaRixMachine machine)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder };
            start.EnvironmentVariables["HOME"] = machine.Home;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = machine.RegistryPath;
            Process process = Process.Start(start);
            // stdin is closed at once, so a program that asks for input sees end-of-input instead
            // of waiting.
            process.StandardInput.Close();
            return process;
        }

        public void Dispose()
        {
            // Kill throws on a process that has already exited, so it is checked first.
            if (!service.HasExited)
            {
                service.Kill();
            }
            service.WaitForExit();
            service.Dispose();
        }
    }
}
