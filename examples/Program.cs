/*
 * Runs an interactive loop that initializes the DLL, reads one command per line from standard
 * input, calls the matching CashStation wrapper and prints its result, then calls Done when the
 * user quits or the input ends.
 */
using System;
using System.IO;
using Ralvavio.Fennovex.Models.Unmanaged;
using Dll = Ralvavio.Fennovex.Ralvavio;

namespace Ralvavio.Fennovex.Example
{
    /// <summary>
    /// Does the cash station's part: Init, then the commands read from the input
    /// (email &lt;text&gt;, card &lt;number&gt;, check &lt;file&gt;, quit), printing what the DLL answers.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Dll.Init();
            Console.WriteLine("Commands: email <text>, card <number>, check <file>, quit");

            string line;
            // ReadLine gives null at the end of input, which ends the loop and falls through to
            // the Done call below it.
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting with a count of 2 keeps spaces inside the argument: "email a b" gives
                // the command "email" and the argument "a b". An empty line gives a single "" and
                // lands in the empty case.
                string[] command = line.Trim().Split(new[] { ' ' }, 2);
                string argument = command.Length > 1 ? command[1].Trim() : string.Empty;
                try
                {
                    switch (command[0])
                    {
                        case "email":
                            int found = CashStation.FindEmail(argument, out FindEmailInfo email);
                            Console.WriteLine($"Result {found}, CardID {email.CardID}, Account {email.Account}");
                            break;
                        case "card":
                            int result = CashStation.GetCardInfo(long.Parse(argument), out PCard29Info card, out string cardOut);
                            Console.WriteLine("Result " + result);
                            // Prints every public field of the returned struct by reflection, so
                            // fields added to PCard29Info show up without any change here.
                            foreach (var field in typeof(PCard29Info).GetFields())
                                Console.WriteLine($"  {field.Name} = {field.GetValue(card)}");
                            Console.WriteLine("OutBuf " + cardOut);
                            break;
                        case "check":
                            int transactions = CashStation.Transactions(File.ReadAllBytes(argument), out string checkOut);
                            Console.WriteLine("Result " + transactions);
                            Console.WriteLine("OutBuf " + checkOut);
                            break;
                        case "quit":
                            // Returning here skips the Done after the loop, so Done runs only once
                            // on quit.
                            Dll.Done();
                            return;
                        case "":
                            break;
                        default:
                            Console.WriteLine("Unknown command " + command[0]);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            Dll.Done();
        }
    }
}
