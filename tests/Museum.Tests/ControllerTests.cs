/*
 * Drives the player rig and checks three controller features. A click reaches subscribers of the
 * static InputClick.clickSth only when the button is clicked, not while merely aiming. A touchpad
 * press shows a landing mark, and its release moves the player there. The Back button opens a quit
 * dialog whose two boxes either close it or set the quit flag. A second test feeds charge levels
 * to a right-hand controller and checks which child of the battery object stays active.
 */
using System.Collections.Generic;
using System.Linq;
using HVRCORE;
using UnityEngine;
using Xunit;

namespace Museum.Tests
{
    public class ControllerTests : EngineTest
    {
        [Fact]
        public void ControllerClicksTeleportsAndAsksToQuit()
        {
            var rig = new Rig();
            rig.eye.transform.localPosition = new Vector3(0.3f, 1.6f, -0.2f);
            GameObject target = Box("Target", Obj("Scene"), new Vector3(0, 1, 5));
            var hits = new List<string>();
            ClickSth record = hit => hits.Add(hit.transform.name);
            // The event is static, so the handler is removed again before the assertion, and later
            // tests no longer add to this list.
            InputClick.clickSth += record;
            rig.Aim(target.transform.position);
            Run(0.1f);
            Assert.Empty(hits);
            rig.Click(target);
            InputClick.clickSth -= record;
            Assert.Equal(new[] { "Target" }, hits);

            // Pointing at nothing from 1 m above the floor, level: the arc lands 8 * sqrt(2 / 9.8) m ahead.
            rig.controller.transform.position = new Vector3(3, 1, 0);
            rig.Press(ButtonType.Touchpad);
            Engine.Frame(0.02f);
            Assert.True(rig.landingMark.activeSelf);
            Near(new Vector3(3, 0, 3.6140f), rig.landingMark.transform.position);
            rig.Release(ButtonType.Touchpad);
            Assert.False(rig.landingMark.activeSelf);
            // The player is placed so that the eye, offset by 0.3 in x and -0.2 in z, stands over
            // the mark: 3 - 0.3 = 2.7 and 3.6140 + 0.2 = 3.8140.
            Near(new Vector3(2.7f, 0, 3.8140f), rig.player.transform.position);

            Vector3 eye = rig.eye.transform.position;
            // Both boxes sit 1 m in front of the eye, 0.3 m to either side, so each can be aimed
            // at on its own.
            GameObject confirm = Box("ConfrimQuit", rig.quitUI, eye + new Vector3(-0.3f, 0, 1));
            GameObject cancel = Box("CancelQuit", rig.quitUI, eye + new Vector3(0.3f, 0, 1));
            Assert.False(rig.quitUI.activeSelf);
            rig.Press(ButtonType.Back);
            rig.Release(ButtonType.Back);
            Assert.True(rig.quitUI.activeSelf);
            rig.Click(cancel);
            Assert.False(rig.quitUI.activeSelf);
            Assert.False(quit);
            rig.Press(ButtonType.Back);
            rig.Release(ButtonType.Back);
            rig.Click(confirm);
            Assert.True(quit);
        }

        [Fact]
        public void BatteryShowsOnlyTheChildOfItsBucket()
        {
            var hand = new HandController();
            HVRController.m_RightController = hand;
            GameObject root = SceneRoot("Battery");
            GameObject[] levels = Enumerable.Range(0, 4).Select(i => Obj("level" + i, root)).ToArray();
            root.AddComponent<HVRBattery>().controllerIndex = ControllerIndex.RIGHT_CONTROLLER;
            root.SetActive(true);
            // Each pair is a charge and the one child index that must stay active: 100 gives
            // level3, 26 gives level1 and 25 gives level0, so 25 and 26 fall on either side of a
            // bucket edge.
            foreach (var (charge, shown) in new[] { (100, 3), (26, 1), (25, 0) })
            {
                hand.batteryLevel = charge;
                Engine.Frame(0.02f);
                Assert.Equal(Enumerable.Range(0, 4).Select(i => i == shown), levels.Select(l => l.activeSelf));
            }
        }
    }
}
