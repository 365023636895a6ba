/*
 * Holds the seven configured locations as read-only strings that the constructor sets once from
 * the values Main reads out of the config. Downloader uses them as the bases of its download URLs,
 * joining Gordon and HofFurni with a slash and file names, and using the gamedata addresses as
 * they stand.
 */
namespace SwfDownloader
{
    class Swf
    {
        private string pExternalVariables = "";
        private string pExternalFlashTexts = "";
        private string pProductData = "";
        private string pFurniData = "";
        private string pGordonDir = "";
        private string pHofFurni = "";
        private string pGamedata = "";

        public string ExternalVariables { get { return pExternalVariables; } }
        public string ExternalFlashTexts { get { return pExternalFlashTexts; } }
        public string HofFurni { get { return pHofFurni; } }
        public string Furnidata { get { return pFurniData;} }
        public string Productdata { get { return pProductData; } }
        public string Gordon { get { return pGordonDir; } }
        public string Gamedata { get { return pGamedata; } }

        /// <summary>
        /// The argument order must match the VarRead keys passed in Main.
        /// </summary>
        public Swf(string gordon, string externalVariables, string externalFlashTexts, string productData,
            string furniData, string hofFurni, string gamedata)
        {
            this.pGordonDir = gordon;
            this.pExternalVariables = externalVariables;
            this.pExternalFlashTexts = externalFlashTexts;
            this.pProductData = productData;
            this.pFurniData = furniData;
            this.pHofFurni = hofFurni;
            this.pGamedata = gamedata;
        }
    }
}
