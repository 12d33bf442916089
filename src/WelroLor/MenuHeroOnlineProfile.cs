/*
 * Declares MenuHeroOnlineProfile, an empty class in WelroLor with no members.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{ 
    public class MenuHeroOnlineProfile
    {
        
    } //class
} //namspace
