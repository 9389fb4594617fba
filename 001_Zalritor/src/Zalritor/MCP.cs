/*
 * Downloads login records one day at a time from a web endpoint, sorts them into half-hour columns
 * per game, and draws them as stacked coloured bars into a texture shown on img, printing per-game
 * totals after each day. Refresh resets the buckets, paints the texture black and starts GetDays,
 * which runs GetDay for each day in turn. Each GetDay adds its logins to loginDataDict and then
 * redraws and recounts every column collected so far, so the graph and the totals grow as days
 * arrive.
 */
using Zalritor;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Networking;

namespace Zalritor
{
    public class MCP : MonoBehaviour
    {
        /// <summary>
        /// Inclusive range of day numbers fetched, each within monthTxt, with one request per day.
        /// </summary>
        public int dayFrom = 0;
        public int dayTo = 0;
        public Vector2 imgSize = Vector2.one * 100f;
        public RawImage img;
        public string monthTxt = "12";
        /// <summary>
        /// Only these games are drawn and totalled; their order sets the bar colours blue, red,
        /// green and yellow and the stacking order within each column.
        /// </summary>
        public string[] gameNames = new string[] { "AirWars2", "AirWars3", "MotorWars2", "TankOff2" };
        int lastMsgID = 0;
        bool isGettingData = false;
        Texture2D texture;
        /// <summary>
        /// Column index (half-hours since firstTick) → game name → logins; kept across days within
        /// one Refresh.
        /// </summary>
        Dictionary<int, Dictionary<string, List<LoginData>>> loginDataDict;
        Dictionary<string, int> totalLogins;
        int cDay = 0;
        /// <summary>
        /// Half-hour count of the first login processed; zero means not yet set.
        /// </summary>
        long firstTick = 0;

        void Start()
        {
            Refresh();
        }


        public void Refresh()
        {
            lastMsgID = 0;
            cDay = 0;

            loginDataDict = new Dictionary<int, Dictionary<string, List<LoginData>>>(); // Hour => games => logins
            totalLogins = new Dictionary<string, int>();

            // Graph Setup
            texture = new Texture2D((int)imgSize.x, (int)imgSize.y);
            texture.filterMode = FilterMode.Point;
            img.texture = texture;
            img.GetComponent<CanvasRenderer>().SetTexture(texture);

            // Fill graph slots with black
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    texture.SetPixel(x, y, Color.black);
                }
            }
            texture.Apply();
            // Game totals
            foreach (var gameName in gameNames)
            {
                if (totalLogins.ContainsKey(gameName) == false)
                    totalLogins.Add(gameName, 0);
            }

            StartCoroutine(GetDays());
        }

        /// <summary>
        /// Each day's coroutine is awaited before the next starts, so requests run one at a time in
        /// day order.
        /// </summary>
        IEnumerator GetDays()
        {
            cDay = dayFrom;
            while (cDay <= dayTo)
            {
                yield return StartCoroutine(GetDay(cDay));
                cDay++;
            }
            print("[COMPLETED]");
        }


        IEnumerator GetDay(int dayNum)
        {
            print("============================================");
            print("GetDay: " + dayNum);

            WWWForm form = new WWWForm();
            
            form.AddField("dateFrom", string.Format("2020-{0}-{1}", monthTxt, dayNum));
            form.AddField("dateTo", string.Format("2020-{0}-{1}", monthTxt, dayNum + 1));
            UnityWebRequest www = UnityWebRequest.Post("https://games-stats.example/php/GamesData/MCP.php", form);
            yield return www.SendWebRequest();
            // A failed request or a "Nothing New" reply leaves the graph and totals untouched for
            // that day.
            if (www.hasError())
            {
                print(www.error + ":" + www.downloadHandler.text);
            }
            else if (www.text() == "Nothing New")
            {
                print("Nothing New");
            }
            else
            {
                var responseTxt = www.text();
                LoginData[] logins = null;
                try
                {
                    // If parsing fails, this day's coroutine stops and GetDays goes on to the next
                    // day.
                    logins = JsonHelper.FromJson<LoginData>(responseTxt);
                }
                catch
                {
                    Debug.LogError("Could not parse: " + responseTxt);
                    isGettingData = false;
                    www.Dispose();
                    yield break;
                }

                // DateTime ticks are 100 ns, so 10,000,000 × 60 × 30 ticks make 30 minutes;
                // dividing by this turns a time into a half-hour count.
                long divider = 10000000L * 60L * 30L;

                int loginCnt = 0;
                foreach (var login in logins)
                {
                    lastMsgID = login.id;

                    loginCnt++;
                    DateTime dt = DateTime.Parse(login.time);
                    long tick = dt.Ticks;
                    tick /= divider;
                    if (firstTick == 0)
                        firstTick = tick;
                    // Example: with the first login at 00:10 and this one at 13:45 on the same
                    // day, their half-hour counts are 27 apart, so xIndex is 27; 48 columns span
                    // one day.
                    tick -= firstTick;
                    int xIndex = System.Convert.ToInt32(tick);

                    // Columns at multiples of 48, a whole day after the first login's half-hour,
                    // get a full-height grey line that bars drawn later paint over.
                    if (xIndex % 48 == 0)
                    {
                        for (int i = 0; i < img.texture.height; i++)
                        {
                            texture.SetPixel(xIndex, i, Color.grey);
                        }
                    }

                    if (loginDataDict.ContainsKey(xIndex) == false)
                    {
                        loginDataDict.Add(xIndex, new Dictionary<string, List<LoginData>>());
                    }
                    if (loginDataDict[xIndex].ContainsKey(login.game) == false)
                    {
                        loginDataDict[xIndex].Add(login.game, new List<LoginData>());
                    }
                    loginDataDict[xIndex][login.game].Add(login);
                }

                print("FIRST: " + logins[0].time + "  " + logins[0].game);
                print("LAST: " + logins[logins.Length - 1].time + "  " + logins[logins.Length - 1].game);

                print("TOTAL LOGINS: " + logins.Length.Commas());

                // Totals are rebuilt from all buckets after every day, so they cover every day
                // fetched so far.
                foreach (var gameName in gameNames)
                    totalLogins[gameName] = 0; // counted again below over all the days' buckets
                for (int i = 0, lastKey = loginDataDict.Keys.Max(); i <= lastKey; i++)
                {
                    if (loginDataDict.ContainsKey(i) == false)
                        continue;

                    var curHourData = loginDataDict[i];

                    // Stack height in this column: each login is one pixel, and the count rises
                    // before drawing, so row 0 stays clear. Example: 3 AirWars2 and 2 TankOff2
                    // logins give blue rows 1–3 and yellow rows 4–5.
                    int pixCount = 0;
                    foreach (var gameName in gameNames)
                    {
                        if (curHourData.ContainsKey(gameName) == false)
                        {
                            continue;
                        }
                        var curGameLogins = curHourData[gameName];

                        totalLogins[gameName] += curGameLogins.Count;
                        // Names past the fourth entry of gameNames keep white.
                        Color curGameColor = Color.white;
                        if (gameName == gameNames[0])
                        {
                            curGameColor = Color.blue;
                        }
                        else if (gameName == gameNames[1])
                        {
                            curGameColor = Color.red;
                        }
                        else if (gameName == gameNames[2])
                        {
                            curGameColor = Color.green;
                        }
                        else if (gameName == gameNames[3])
                        {
                            curGameColor = Color.yellow;
                        }

                        foreach (var curLogin in curGameLogins)
                        {
                            pixCount++;
                            texture.SetPixel(i, pixCount, curGameColor);
                        }
                    }
                }
                texture.Apply();
                img.color = Color.white;


                print("============================================");
                // Printed in ascending order of count.
                foreach (var pair in totalLogins.OrderBy(key => key.Value))
                {
                    print(string.Format("Total {0} = {1}", pair.Key, pair.Value));
                }
            }
        }



    }
}
