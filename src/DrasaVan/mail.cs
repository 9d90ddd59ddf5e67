/*
 * Debug-only window for requesting a chosen number of generated mail messages. Get Mail parses the
 * typed count into the static countMessages, sets PresentsUI.testMail and asks NetworkChecker to
 * open the presents screen. ResponseMail later builds a randomized JSON response from that stored
 * count, which stays set for later calls because it is static.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DrasaVan
{
    public class mail : MonoBehaviour
    {
        private HUDMenu hudMenu;

        private const int windowID = 1727;
        private Rect mailWindow;

        public GUISkin mailSkin;
        private static int countMessages = 0;
        private string messages = string.Empty;

        public mail() { }

        private void Awake()
        {
            // Keeps the object across scene loads. Non-debug builds deactivate it here, so Init,
            // OnGUI and the window never run.
            DontDestroyOnLoad(gameObject);
            if (!UnityEngine.Debug.isDebugBuild)
            {
                gameObject.SetActive(false);
                return;
            }

            Init();
        }

        private void Init()
        {
            UnityEngine.Debug.Log("Mail ACTIVE");
            hudMenu = FindObjectOfType<HUDMenu>();

            // The rect is in targetResolution units and centred, so a 1920x1080 target puts the
            // 400x200 window at (760, 440).
            mailWindow = new Rect(
                hudMenu.targetResolution.x / 2f - 200f,
                hudMenu.targetResolution.y / 2f - 100,
                400,
                200);
        }

        private void Update() { }

        private void OnGUI()
        {
            // Scales all GUI drawing by HUDMenu.ratioX and ratioY, so the targetResolution-based
            // rect maps onto the real screen.
            GUI.matrix = Matrix4x4.TRS(
                new Vector3(0, 0, 0),
                Quaternion.identity,
                new Vector3(HUDMenu.ratioX, HUDMenu.ratioY, 1));


            // GUI.Window returns the dragged rect, and storing it keeps the window's position
            // between frames.
            mailWindow = GUI.Window(
                windowID,
                mailWindow,
                DoMyWindow,
                string.Empty,
                mailSkin.window);

        }

        private void DoMyWindow(int windowID)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Count Messages", mailSkin.label);
            messages = GUILayout.TextField(messages, mailSkin.textField);
            GUILayout.EndHorizontal();
            GUILayout.Label(string.Empty, mailSkin.label);

            // Get Mail is disabled only while the field is empty. GetMail parses the text with
            // Convert.ToInt32.
            GUI.enabled = messages != string.Empty;
            if (GUILayout.Button("Get Mail", mailSkin.button))
            {
                GetMail(Convert.ToInt32(countMessages));
            }
            GUI.enabled = true;

            if (GUILayout.Button("Close", mailSkin.button))
            {
                this.enabled = false;
                Fiches.ShowFich = false;
            }

            GUI.DragWindow();
        }

        private void GetMail(int mail)
        {
            countMessages = Convert.ToInt32(messages);
            PresentsUI.testMail = true;

            NetworkChecker.CheckConnection(
                GlobalSceneManager.instance.ShowPresents,
                null);

            this.enabled = false;
            Fiches.ShowFich = false;
        }

        public static JToken ResponseMail()
        {
            List<data> resp = new List<data>();
            // Adds one entry per stored count. With countMessages at 3, the third constructor
            // argument runs 110, 111, 112; a count of 0 gives an empty list.
            for (int i = 0; i < countMessages; i++)
            {
                // About half the entries are "ask" and the rest are "give".
                string ask = UnityEngine.Random.Range(0f, 100f)
                    / 100f < 0.5f ? "ask" : "give";

                // Integer Range excludes its upper bound, so the second argument is 1 or 2. The
                // timestamp is placed 100 to 9999 units before now.
                data d = new data(UnityEngine.Random.Range(10000000, 20000000),
                UnityEngine.Random.Range(1, 3),
                110 + i,
                ask,
                PFExtensions.PFExtension.GetTimestamp()
                - UnityEngine.Random.Range(100, 10000));

                resp.Add(d);
            }

            system sys = new system(UnityEngine.Random.Range(100, 500),
                PFExtensions.PFExtension.GetTimestamp(),
                UnityEngine.Random.Range(3f, 5f), UnityEngine.Random.Range(0.3f, 0.5f) / 100f, "web33", "yes", "ru");

            response r = new response(resp, sys);
            json json = new json(r);

            JToken response = JToken.FromObject(json);
            UnityEngine.Debug.Log(response);

            return response;
        }
    }
}
