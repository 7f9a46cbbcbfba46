using UnityEngine;
using Facebook;
using Facebook.Unity;
using UnityEngine.UI;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.ui {
}
