/*
 * Builds the marina scene for tests out of blank components and hands its key parts to the tests
 * through static fields. Register puts the Star and Laser boat prefabs into their asset bundles
 * and installs Build as the builder for SceneController.Marina, so it must run before that scene
 * is loaded. Build creates every component, repoints the placeholder references among them with
 * Point, and passes each component to Auto only once all links are set.
 */
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using static Tests.Marina.MarinaRun;
using Tests.Support;

namespace Tests.Marina
{
	/// <summary>
	/// The marina scene ("BoatCustomer") as the tests need it: the boats list and the pontoons, the boat
	/// customer view with its three tabs, the upgrade buttons with their popups and the two decoration panels;
	/// and the boats' prefabs in their bundles.
	/// </summary>
	static class MarinaScene
	{
		/// <summary>
		/// Null until Build has run; each later build replaces them with the new scene's objects.
		/// </summary>
		public static MarinaButtonUpgrade UpgradeUpwind, SpeedUp;
		public static MarinaBoatDecorationPanel Colors, Logos;
		public static MarinaBoatCustomToggle Screens;
		/// <summary>
		/// The three panel roots of the customer view; Tabs[i] belongs to the toggle at the same
		/// index.
		/// </summary>
		public static GameObject[] Tabs;

		/// <summary>A boat prefab in its bundle "vrships-{tag}": the boat, its decoration and sails, a hull.</summary>
		static void Boat(string tag, string prefabName)
		{
			var prefab = EngineLoop.NewPrefab(prefabName, typeof(Boat), typeof(BoatDecoration), typeof(SailsController));
			Scenes.Wire(prefab.GetComponent<SailsController>(), 2);
			var hull = new GameObject("Hull", typeof(MeshFilter), typeof(MeshRenderer));
			// Parented with worldPositionStays false, so the hull sits at the prefab's local
			// origin.
			hull.transform.SetParent(prefab.transform, false);
			Graphics(prefab);
			// Boat("star", "Star") registers the prefab "Star" in the bundle "vrships-star", the
			// same tag the race config gives as its UnityTag.
			AssetBundleManager.RegisterAsset("vrships-" + tag, prefabName, prefab);
		}

		public static void Register()
		{
			Boat("star", "Star");
			Boat("laser", "Laser");
			// Build is stored here, not called.
			EngineSettings.SceneBuilders[SceneController.Marina] = Build;
		}

		/// <summary>Points a scene reference at another object of the scene (the blank one made for it goes).</summary>
		static void Point(Component owner, string field, Object value)
		{
			// The field's current value must be a Component or a GameObject; for a component its
			// whole game object is destroyed, not just the component, before the field gets the
			// new value.
			var blank = Ui.Get<object>(owner, field);
			Object.DestroyImmediate(blank is Component c ? c.gameObject : (GameObject)blank);
			Scenes.Set(owner, field, value);
		}

		/// <summary>
		/// Unlike a bare Scenes.Blank, the object is switched active before it is returned; the
		/// panels' rows and buttons and the tab buttons use it.
		/// </summary>
		static T Make<T>(string name, Transform parent = null) where T : Component
		{
			var c = Scenes.Blank<T>(name, parent);
			c.gameObject.SetActive(true);
			return c;
		}

		static MarinaBoatDecorationPanel Panel(string name, BoatsDecorationsManager.DecorationType type)
		{
			var panel = Scenes.Blank<MarinaBoatDecorationPanel>(name);
			Scenes.Set(panel, "m_type", type);
			// Each panel gets one active row holding one active button; the panel object itself is
			// left as Blank made it.
			var row = Make<MarinaBoatDecorationPanelRow>("Row_0", panel.transform);
			var button = Make<MarinaBoatDecorationPanelRowButton>("Button_0", row.transform);
			Scenes.Wire(button.GetComponent<ToggleButton>(), 1);
			Scenes.Set(row, "m_buttons", new List<MarinaBoatDecorationPanelRowButton> { button });
			// The row is appended to the list the panel already holds rather than replacing that
			// list.
			Ui.Get<List<MarinaBoatDecorationPanelRow>>(panel, "m_rows").Add(row);
			return panel;
		}

		static MarinaButtonUpgrade Upgrade(string name, UpgradeLevelType stat, UpgradeAction action)
		{
			var button = Scenes.Blank<MarinaButtonUpgrade>(name);
			Scenes.Set(button, "m_upgradeLevelType", stat);
			Scenes.Set(button, "m_upgradeActionType", action);
			return button;
		}

		static void Build()
		{
			var uiCamera = new GameObject("UICamera", typeof(Camera)) { tag = "UICamera" };
			uiCamera.GetComponent<Camera>().orthographic = true;
			// Orthographic and moved back to z = -10, so the camera looks along +z at the origin.
			uiCamera.transform.position = new Vector3(0f, 0f, -10f);
			var boats = Scenes.Blank<MarinaBoatListManager>("MarinaBoatListManager");
			Colors = Panel("PanelColors", BoatsDecorationsManager.DecorationType.Color);
			Logos = Panel("PanelLogos", BoatsDecorationsManager.DecorationType.Logo);

			Screens = Scenes.Blank<MarinaBoatCustomToggle>("ScreenToggle");
			Point(Screens, "m_panelColors", Colors);
			Point(Screens, "m_panelLogo", Logos);

			var pontoon = Scenes.Blank<MarinaPontoon>("PontoonTile");
			var marina = Scenes.Blank<MarinaManager>("MarinaManager");
			Point(marina, "m_firstPontoon", pontoon.gameObject);
			Point(marina, "m_decorationPanelColors", Colors);
			Point(marina, "m_decorationPanelLogos", Logos);
			Point(marina, "m_screenToggle", Screens);

			// the customer view: the upgrade, logos and colours tabs over their panels
			var customer = Scenes.Blank<MarinaCustomerManager>("MarinaCustomerManager");
			// The tabs go under the toggles group the customer manager already references, not
			// under a new one.
			var group = Ui.Get<MarinaCustomPanelTogglesGroup>(customer, "m_togglesGroup");
			var toggles = new TogglesGroup.ToggleSetup[3];
			Tabs = new GameObject[3];
			// Each pass makes tab i with its button and panel i, both children of the group, so
			// toggles[i] and Tabs[i] pair by index.
			for (int i = 0; i < 3; i++)
			{
				var tab = new GameObject("Tab" + i, typeof(RectTransform));
				tab.transform.SetParent(group.transform, false);
				toggles[i].Button = Make<ButtonScaleOnMouse>("Button", tab.transform);
				Tabs[i] = new GameObject("Panel" + i, typeof(RectTransform));
				Tabs[i].transform.SetParent(group.transform, false);
			}
			Scenes.Set(group, "m_toggles", toggles);
			Scenes.Set(group, "m_panelRoots", Tabs);

			UpgradeUpwind = Upgrade("UpgradeUpwind", UpgradeLevelType.upwindLevel, UpgradeAction.start);
			SpeedUp = Upgrade("SpeedUp", UpgradeLevelType.none, UpgradeAction.speedUp);

			foreach (Component c in new Component[] { Colors, Logos, Screens, pontoon, marina, customer, UpgradeUpwind, SpeedUp, boats })
				Auto(c);
		}
	}
}
