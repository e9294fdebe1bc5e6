using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class SharedScene
    {
        /// <summary>
        /// The panels the world's locations open (passage, port, bank) and the sea journey panel.
        /// Built after the hero, whose Start finds the bank and port panels by tag before they
        /// hide themselves in theirs.
        /// </summary>
        private static void AddLocationPanels(Transform ui)
        {
            CanvasGroup passage = Make.Panel("PassagePanel", ui);
            TopBar(passage.transform);
            Transform passageOps = Make.Ui("OpsWrapper", passage.transform).transform;
            Transform details = Make.Ui("PassageDetails", passageOps).transform;
            Make.Text("Title", details);
            Make.Text("Text", details);
            Make.Button("WalkThruButton", passageOps, "Walk through");
            passage.gameObject.AddComponent<PassageCtrl>();
            passage.gameObject.AddComponent<SceneLoader>();
            // The same loading screen as the "Game" object's loader (SharedScene.Menus.cs).
            Transform loading = ui.Find("LoadingScreen");
            Make.Set(passage.gameObject.AddComponent<CombinedLoader>(), ("loadingScreen", loading.gameObject),
                ("progressBar", loading.Find("ProgressBar").GetComponent<Slider>()),
                ("loadingText", loading.Find("LoadingText").GetComponent<TMP_Text>()), ("timerText", loading.Find("TimerText").GetComponent<TMP_Text>()));

            GameObject port = Make.Ui("PortPanel", ui, typeof(Image));
            port.tag = "PortUIWrapper";
            TopBar(port.transform);
            PortConnection row = Make.Prefab("PortConnection", typeof(PortConnection)).GetComponent<PortConnection>();
            Make.Set(row, ("_destination", Make.Text("Destination", row.transform).transform),
                ("_duration", Make.Text("Duration", row.transform).transform),
                ("_cost", Make.Text("Cost", row.transform).transform), ("_startButton", Make.Button("Sail", row.transform, "Sail")));
            Make.Set(port.AddComponent<PortCtrl>(), ("_title", port.transform.Find("Top Bar/Title")),
                ("_description", Make.Text("Description", port.transform).transform),
                ("_portConnectionsWrapper", Make.Ui("Connections", port.transform).transform), ("_portConnectionPrefab", row));

            // BankCtrl finds its parts by name in Awake.
            GameObject bank = Make.Ui("BankPanel", ui, typeof(Image));
            bank.tag = "BankUIWrapper";
            TopBar(bank.transform);
            Make.Text("LoadingWrapper", bank.transform, "Loading...");
            Transform bankOps = Make.Ui("OpsWrapper", bank.transform).transform;
            Make.Text("Pocket Label", bankOps, "In your pocket:");
            Make.Text("Pocket Amount", bankOps);
            Make.Text("Bank Label", bankOps, "In the bank:");
            Make.Text("Bank Amount", bankOps);
            foreach (string op in new[] { "Deposit", "Withdraw" })
            {
                foreach (int percent in new[] { 10, 50, 100 })
                    Make.Button(op + percent + " Button", bankOps, percent + "%");
            }
            bank.AddComponent<BankCtrl>();

            // JourneyInfo reads its texts in Awake when a journey is on, so they are set before it
            // becomes active. The minimap and the camp button hide during the journey.
            GameObject journey = Make.Panel("JourneyPanel", ui).gameObject;
            journey.SetActive(false);
            Make.Set(journey.AddComponent<JourneyInfo>(), ("minimapWrapper", ui.Find("Minimap").gameObject),
                ("campStartButton", ui.Find("UIMenu/StartCampButton").gameObject),
                ("journeyMessageText", Make.Text("Message", journey.transform)), ("realTimeText", Make.Text("RealTime", journey.transform)));
            journey.SetActive(true);
        }

        /// <summary>"Top Bar" with the panel's "Title" and "CloseButton".</summary>
        private static void TopBar(Transform panel)
        {
            Transform bar = Make.Ui("Top Bar", panel).transform;
            Make.Text("Title", bar);
            Make.Button("CloseButton", bar, "Close");
        }
    }
}
