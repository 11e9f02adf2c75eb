using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using DL500.Utilities;
using System.Collections;

namespace DL500GUI
{
    /// <summary>
    /// Checks new PINs against PANELUSERS for one panel by comparing encrypted values written as 0x
    /// hex literals.
    /// </summary>
    class PINValidation
    {

        /// <summary>
        /// Convert an array of bytes into a hex string prefixed with 0x, where each byte
        /// is written as two hex digits
        /// </summary>
        private static string ConvertByteIntoString(byte[] data)
        {
            StringBuilder PINString = new StringBuilder("0x");

            foreach (byte b in data)
            {
                // Two uppercase hex digits per byte, so { 0x0A, 0xFF } becomes "0x0AFF".
                PINString.Append(string.Format("{0:X2}", b));
            }

            return PINString.ToString();
        }


        /// <summary>
        /// Convert a string into an array of bytes. This must operate in reverse
        /// of the above function
        /// </summary>
        private static byte[] ConvertStringIntoByte(string data)
        {
            // A PIN has 16 bytes
            byte[] pinData = new byte[16];

            int j = 0;
            // Convert an input string in to numbers, 2 at a time
            for (int i = 2; i < data.Length; i++)
            {
                // ++i consumes the second digit of the pair, so together with the loop's i++ each
                // pass advances by two; "0x4E" gives the byte 0x4E.
                string strDigit = string.Format("{0}{1}", data[i], data[++i]);

                pinData[j++] = Convert.ToByte(strDigit, 16);
            }

            return pinData;
        }


        /// <summary>
        /// Makes the duress variant by moving the last digit one step with wraparound, then
        /// encrypts it into the same hex form. For 1234 it gives 1235 going up and 1233 going down;
        /// for 1239 going up it gives 1230.
        /// </summary>
        private static string BuildDuressPIN(string inputPIN, bool IncreasLastDigit)
        {
            string duressPIN = "";
            char[] inputPinArray = new char[inputPIN.Length];
         
            char LastCharacter = inputPIN[inputPIN.Length-1];
          
            // Copies every character except the last, which is always set by one of the branches
            // below.
            inputPIN.CopyTo(0, inputPinArray, 0, inputPIN.Length - 1);
            
            
            if (IncreasLastDigit)
            {
                if (LastCharacter == '9')
                    inputPinArray[inputPinArray.Length - 1] = '0';
                else
                {
                   // Digit characters are consecutive in ASCII, so adding or subtracting one moves
                   // to the next or previous digit.
                   byte LastDigit = (byte)LastCharacter;
                   inputPinArray[inputPinArray.Length - 1] = Convert.ToChar(++LastDigit);
                }
            }
            else
            {
                if (LastCharacter == '0')
                    inputPinArray[inputPinArray.Length - 1] = '9';
                else
                {
                    byte LastDigit = (byte)LastCharacter;
                    inputPinArray[inputPinArray.Length - 1] = Convert.ToChar(--LastDigit);
                }
            }

            duressPIN = new string(inputPinArray);


            // Encrypt the PIN
            byte[] encryptedPIN =  EncryptDecrypt.EncryptData(duressPIN);

            // convert the PIN to a hex String, i.e. 0x4ED4FAB541C22EAB4DE42F..etc
            duressPIN = ConvertByteIntoString(encryptedPIN);

            return duressPIN;
        }


        /// <summary>
        /// Check if the input PIN is valid. Note that the Normal, Duress and Duress Engineer PINs must all be different
        /// </summary>
        public static bool IsPanelUserPINValid(string newPin, int panelID, int duressType, DbCommand dbComm)
        {
            // Encrypt the PIN
            byte[] encryptedPIN = EncryptDecrypt.EncryptData(newPin);

            // convert the PIN to a hex String, i.e. 0x4ED4FAB541C22EAB4DE42F..etc
            string strPIN = ConvertByteIntoString(encryptedPIN);

            string queryString = string.Format("SELECT USER_PIN FROM PANELUSERS WHERE USER_PIN = {0} AND ID_PANEL = {1}",
                                                strPIN, panelID);

          
            ArrayList resultsSet = DBMgr.GetSingleValuesArray(dbComm, queryString);

            if (resultsSet.Count > 0)
            {
                return false;
            }
            else if (duressType == 1)
            {

                //Generate a new PIN which is the same as the user PIN except the last digit which
                //has one added to it
                strPIN = BuildDuressPIN(newPin, true);
                                                
                queryString = string.Format("SELECT USER_PIN FROM PANELUSERS WHERE USER_PIN = {0} AND ID_PANEL = {1}",
                                                strPIN, panelID);

                resultsSet = DBMgr.GetSingleValuesArray(dbComm, queryString);
                
                if (resultsSet.Count > 0)
                {
                    return false;
                }

                //Generate a a PIN which is the same as the user PIN except the last digit which
                //has one taken from it
                strPIN = BuildDuressPIN(newPin, false);



                queryString = string.Format("SELECT USER_PIN FROM PANELUSERS WHERE USER_PIN = {0} AND ID_PANEL = {1}",
                                                strPIN, panelID);

                resultsSet = DBMgr.GetSingleValuesArray(dbComm, queryString);

                if (resultsSet.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// do a batch check of the PINs
        /// </summary>
        public static bool ArePINsValid(ArrayList pinList, int panelId, int duressType, DbCommand dbComm)
        {

            foreach(string pin in pinList)
            {
                if (pin != null)
                {
                    byte[] pinData = ConvertStringIntoByte(pin);

                    // Decrypt the data; the block padding is cut off, as the duress PIN changes the last digit
                    string decryptedData = EncryptDecrypt.DecryptData(pinData).TrimEnd('\0');

                    if (!IsPanelUserPINValid(decryptedData, panelId, duressType, dbComm))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
