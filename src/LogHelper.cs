using System;
using System.IO;



namespace DemonicTroop
{
    public class LogHelper
    {
        private static String thePath = "*";

        /// <summary>
        /// Appends one line to a daily file named MW_yyyy-MM-dd.log. The optioPath argument only
        /// counts on the first call that passes something other than "*".
        /// </summary>
        public static void WriteToFile(string errorMessage, string className, string optioPath = "*")
        {
            DateTime aujourdhui = DateTime.Now; // Get today's date
            string strAujourdhui = string.Format("{0:yyyy-MM-dd}", aujourdhui); // Format yyyy-mm-dd.
            string nomFichierSortie = string.Format("MW_{0}.log", strAujourdhui); // Format MW_2018-01-01.log
            // This guards against a culture date separator of "/", which would otherwise be read
            // as a directory.
            nomFichierSortie = nomFichierSortie.Replace("/", "-");

            // The path is latched once, so later optioPath values are ignored.
            if (thePath == "*")
            {
                thePath = optioPath;
            }


            // thePath is joined to the file name directly, so it must end with a separator.
            string finalPath = string.Format("{0}{1}", thePath, nomFichierSortie);

            if (!Directory.Exists(thePath)) //  si le répertoire n'existe pas
            {
                Directory.CreateDirectory(thePath); // on le crée
            }

            if (!File.Exists(finalPath)) // si le fichier finalpath n'existe pas
            {
                File.Create(finalPath).Close();  // on le crée
            }

            using (StreamWriter file = new StreamWriter(finalPath, true)) // on s'abonne
            {
                file.WriteLine(string.Format("[{0} ON {1}] : {2}", DateTime.Now, className, errorMessage)); // On écrit dans le fichier, on fini par la fermeture automatique du fihier via le using
            }
        }


    }

}
