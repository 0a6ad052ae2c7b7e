/*
 * Downloads a version file over HTTP and prints its text or an error. The address joins a base URL
 * (overridable by environment variable), the file name (first argument or default) and a random
 * ten-character query token, so each request's URL differs.
 */
using System;
using System.Net;
using System.Text;

namespace CheckForUpdates {
  class Program {
    /// <summary>
    /// Draws each character from 62 letters and digits; a length of zero or less returns an empty
    /// string.
    /// </summary>
    private static string RandomToken(int length) {
      Random random = new Random();

      const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
      StringBuilder result = new StringBuilder();
      for(int i = 0; i < length; i++) {
        char c = chars[random.Next(0, chars.Length)];
        result.Append(c);
      }
      return result.ToString();
    }

    static void Main(string[] args) {
      string filename = "welvevia-version.txt";
      if(args.Length > 0) {
        filename = args[0];
      }

      // we don't need to generate a true random number
      // CHECKFORUPDATES_URL, when set, replaces the download folder's address.
      string url = (Environment.GetEnvironmentVariable("CHECKFORUPDATES_URL") ?? "https://downloads.example/download/") + filename + "?rand=" + RandomToken(10);

      WebClient webClient = new WebClient();

      try {
        string text = webClient.DownloadString(url);
        // An empty body is thrown as an exception so it prints through the same error path.
        if(String.IsNullOrEmpty(text)) {
          throw new Exception("No content found.");
        }
        Console.WriteLine(text);
      } catch(WebException ex) {
        Console.WriteLine("Error: " + ex.Message);
      } catch(Exception ex2) {
        Console.WriteLine("Error: " + ex2.Message);
      }

    }
  }
}
