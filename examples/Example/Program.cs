// Beispiel: fragt das Portal über PelrivexPortalIF nach den Daten einer Kassenzeile,
// gegeben ihr Lizenzname als Argument.
using System;
using System.Net;
using System.Threading.Tasks;
using X3000_ControlCenterFunction;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Expects the license name as args[0] and returns 0 on success or 1 when the license
        /// lookup fails; without an argument, args[0] throws only after the reachability line has
        /// been printed.
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            var portal = new PelrivexPortalIF();
            Console.WriteLine("Portal erreichbar: " + portal.IsAlive);

            // Only HttpStatusCode.OK counts as success here, and the KundenNummer and ZeilenNummer
            // it sets are the inputs of every later call.
            HttpStatusCode status = await portal.GetKundenNr_ZeilenNr(args[0]);
            if (status != HttpStatusCode.OK)
            {
                Console.WriteLine("Lizenz '" + args[0] + "': " + status);
                return 1;
            }
            Console.WriteLine("Kundennummer: " + portal.KundenNummer + ", Zeilennummer: " + portal.ZeilenNummer);

            await portal.GetLizenznummer(portal.KundenNummer, portal.ZeilenNummer);
            Console.WriteLine("Lizenznummer: " + portal.Lizenznummer);

            await portal.GetVersions(portal.KundenNummer, portal.ZeilenNummer);
            foreach (var version in portal.Versions)
            {
                Console.WriteLine("Version " + version.Key + ": " + version.Value);
            }

            // Dealer data is requested with the customer number alone, without the line number.
            await portal.GetHaendlerInfo(portal.KundenNummer);
            Console.WriteLine("Händler: " + portal.HaendlerInformation.Name + ", " + portal.HaendlerInformation.Telefon + ", " + portal.HaendlerInformation.Email);
            return 0;
        }
    }
}
