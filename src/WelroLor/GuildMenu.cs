using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Guild section of the menu. Each direct child is one page, known by the page component it
    /// carries (GuildSearchMenu, GuildDetailsMenu, GuildBannerPopup, ...); at most one page is
    /// shown by ShowMenu at a time.
    /// </summary>
    public sealed class GuildMenu : MonoBehaviour
    {
        private readonly List<GameObject> m_pages = new List<GameObject>();

        /// <summary>
        /// Registers with the menu system at once, since a footer change hides the guild pages
        /// through it.
        /// </summary>
        private void Awake()
        {
            for (int pageIndex = 0; pageIndex < transform.childCount; ++pageIndex)
            {
                m_pages.Add(transform.GetChild(pageIndex).gameObject);
            }

            SingletonMonoBehaviour<MightyMenuSystem>.Instance.RegisterGuildPage(this);

            HideMenus();
        }

        /// <summary>
        /// Hides every page, then shows the one carrying a component of pageType. A null type
        /// shows the first page, the section's landing page; a type no page carries leaves all
        /// pages hidden.
        /// </summary>
        public void ShowMenu(Type pageType)
        {
            HideMenus();

            GameObject page = pageType != null ? FindPage(pageType) : (m_pages.Count > 0 ? m_pages[0] : null);
            if (page != null)
            {
                page.SetActive(true);
            }
        }

        public void HideMenus()
        {
            foreach (GameObject page in m_pages)
            {
                page.SetActive(false);
            }
        }

        /// <summary>
        /// The page object carrying a T, shown or not; null when no page has one.
        /// </summary>
        public GameObject GetPage<T>()
        {
            return FindPage(typeof(T));
        }

        private GameObject FindPage(Type pageType)
        {
            foreach (GameObject page in m_pages)
            {
                if (page.GetComponent(pageType) != null)
                {
                    return page;
                }
            }
            return null;
        }
    }
}
