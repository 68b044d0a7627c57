/*
 * Makes and checks one-time codes with SHA-1. GetRequestCode hashes password, serial and today's
 * local date as yyyyMMdd, writes the 20-byte hash as 40 uppercase hex characters, and keeps the
 * last length-1 of them plus VER. GetInitCode reads VER back from the last character, hashes the
 * request code followed by the product id, and keeps the last requestCode.Length hex characters.
 * ValidInitCode rebuilds request codes for today and earlier days and accepts initCode if any of
 * them maps to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using Solriro.Utility;

namespace Solriro.Utility
{
    public class OnetimeCodeHelper
    {
        /// <summary>
        /// The character appended to every request code; GetInitCode switches on it to pick the
        /// algorithm.
        /// </summary>
        public const string VER = "1";  // アルゴリズムのバージョン番号(とりあえず、ベタ書き)

        public OnetimeCodeHelper()
        {
        }

        /// <summary>
        /// 要求コードを取得する。
        /// </summary>
        /// <param name="password">本体部分の差し替えパスワード</param>
        /// <param name="serial">ロガー・品番・リビジョン番号</param>
        /// <param name="length"></param>
        /// <returns></returns>
        public string GetRequestCode(string password, string serial, int length)
        {
            //	要求コードの作成
            //	・本日の日付をYYYYMMDD形式の文字列に変換
            //	・「パスワード」＋「シリアル」＋「本日の日付」でデータを作成
            //	・SHA1でハッシュを計算(Hexの文字列に変換)
            //	・文字列変更後のハッシュ値の後ろから(length - 1)文字＋VER(固定文字)を要求コードとする。
            string strRequestCode = string.Empty;
            // Uses the local clock's date, so a code made just before midnight differs from one
            // made just after.
            string strKey = password + serial + DateTime.Now.ToString("yyyyMMdd");
            byte[] data = Encoding.UTF8.GetBytes(strKey);
            SHA1Managed sha = new SHA1Managed();
            byte[] hash = sha.ComputeHash(data);
            sha.Clear();

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                // Two uppercase hex characters per byte, so 40 characters for the 20-byte hash.
                sb.Append(b.ToString("x2").ToUpper());
            }

            // For length 8: sub = 40 - 7 = 33, and the last 7 hex characters plus "1" give 8
            // characters; a length of 41 or more leaves sub at 0 or below and returns empty, while
            // a length of 0 throws in Substring.
            int sub = sb.ToString().Length - (length - 1);
            if (sub > 0)
            {
                strRequestCode = sb.ToString().Substring(sub, length - 1) + VER;
            }
            return strRequestCode;
        }

        /// <summary>
        /// 初期化コードを取得する
        /// </summary>
        /// <param name="requestCode">要求コード</param>
        /// <returns></returns>
        public string GetInitCode(string requestCode, int productID)
        {
            //	初期化コードの作成
            //	・かつ、要求コードからアルゴリズムバージョンを取得
            //	・要求コードをリバースで数えて一桁目の文字を取得
            //	  その文字（1文字）をアルゴリズムバージョンとする。
            //	・アルゴリズムバージョンから生成アルゴリズムに交換する
            //	・生成アルゴリズム
            //		筐体数字よりバージョンに定められる文字数を取得
            //		アルゴリズムバージョン「1」なら
            //		・要求コード＋テンキーの数字を12連で作成
            //    ・作成した文字列をSHA1でハッシュを計算(Hexの文字列に変換)
            //   ・文字列変更後のハッシュ値の後ろから要求コードの長さ分を原則とする。
            //		上記で生成した要求コードから、リバースで1文字目 ⇒ アルゴリズムバージョン
            string strInitCode = string.Empty;

            string strAlgo = string.Empty;
            // アルゴリズムバージョンの取得
            strAlgo = requestCode.Substring(requestCode.Length - 1, 1);

            SHA1Managed sha = new SHA1Managed();
            string strhash = string.Empty;
            switch (strAlgo)
            {
                case VER:
                    // アルゴリズムバージョン：v1の時
                    StringBuilder sb = new StringBuilder();
                    // productID is appended as decimal text; for example, "ABCDEFG1" with 5 hashes
                    // "ABCDEFG15".
                    string str1 = requestCode + productID;
                    byte[] temp = Encoding.UTF8.GetBytes(str1);
                    byte[] hash = sha.ComputeHash(temp);

                    foreach (byte b in hash)
                    {
                        sb.Append(b.ToString("x2").ToUpper());
                    }
                    strhash = sb.ToString();
                    break;
                // strhash stays empty, so the method returns an empty string.
                default:
                    // アルゴリズムバージョンが異なる場合は何も返さない。
                    SolriroLog.Print(SolriroLog.Level.Warning, "アルゴリズムバージョンが不正です。");
                    break;
            }

            // 要求コードの桁数分の文字を初期化コードとして取得する
            if (strhash.Length >= requestCode.Length)
            {
                int sub1 = strhash.ToString().Length - (requestCode.Length);
                strInitCode = strhash.ToString().Substring(sub1, requestCode.Length);
            }
            else
            {
                strInitCode = strhash;
            }

            sha.Clear();
            return strInitCode;
        }


        /// <summary>
        /// 初期化コードの妥当性を判断する。
        /// </summary>
        public bool ValidInitCode(string password, string serial, int length, int day, int productID, string initCode)
        {
            bool result = false;
            List<string> strRequestCode = new List<string>();

            // A day of zero or less gives an empty list, so the result is false.
            strRequestCode = this.GetRequestCode_List(password, serial, length, day);

            // Stops at the first request code whose init code matches exactly, including case.
            for (int i = 0; i < strRequestCode.Count; i++)
            {
                string str = this.GetInitCode(strRequestCode[i], productID);
                if (str == initCode)
                {
                    result = true;
                    break;
                }
            }

            return result;

        }

        // 要求コードの取得一覧
        private List<string> GetRequestCode_List(string password, string serial, int length, int day)
        {
            List<string> strRequestCode = new List<string>();

            for (int i = 0; i < day; i++)
            {
                //	・本日の日付をYYYYMMDD形式の文字列に変換
                //	・「パスワード」＋「シリアル」＋「本日の日付」でデータを作成
                //	・SHA1でハッシュを計算(Hexの文字列に変換)
                //	・文字列変更後のハッシュ値の後ろから(length - 1)文字＋VER(固定文字)を要求コードとする。
                string strKey = password + serial + DateTime.Now.AddDays((double)(-i)).ToString("yyyyMMdd");
                byte[] data = Encoding.UTF8.GetBytes(strKey);
                SHA1Managed sha = new SHA1Managed();
                byte[] hash = sha.ComputeHash(data);
                sha.Clear();

                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2").ToUpper());
                }

                // Same slicing as GetRequestCode, but with no check on sub: a length above 40
                // gives a negative start and Substring throws.
                int sub = sb.ToString().Length - (length - 1);
                strRequestCode.Add(sb.ToString().Substring(sub, length - 1) + OnetimeCodeHelper.VER);
            }

            return strRequestCode;
        }
    }

}
