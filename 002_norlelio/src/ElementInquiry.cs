/*
 * Walks the WPF visual tree with VisualTreeHelper, either upward to the nearest ancestor of a
 * given type or downward depth-first to collect every descendant of a type or to find the first
 * one matching a name. The parent search is static, but the two child searches are instance
 * methods, so callers create an ElementInquiry to use them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace norlelio
{
    /// <summary>
    /// 可视树元素查找
    /// </summary>
    public class ElementInquiry
    {
        /// <summary>
        /// 查找指定类型的父元素
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            // The search starts at the parent, so obj itself is never returned even when it is a
            // T; reaching the root yields null.
            var parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {
                var found = parent as T;
                if (found != null)
                    return found;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// 查找所有指定类型的子元素
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj) where T : FrameworkElement
        {
            var children = new List<T>();

            // Pre-order depth-first walk: each matching child is added before its own descendants,
            // and recursion continues into matching children too, so nested T elements are all
            // included. A leaf gives an empty list.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                {
                    children.Add((T) child);
                }

                children.AddRange(GetChildObjects<T>(child));
            }

            return children;
        }

        /// <summary>
        /// 按名称查找指定类型的子元素，名称为空时返回第一个
        /// </summary>
        public T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                var element = child as T;
                // A null or empty name matches the first T met in depth-first order. Each child is
                // tested before its subtree, and its whole subtree is searched before the next
                // sibling.
                if (element != null && (element.Name == name || string.IsNullOrEmpty(name)))
                {
                    return element;
                }

                var descendant = GetChildObject<T>(child, name);
                if (descendant != null)
                {
                    return descendant;
                }
            }

            return null;
        }
    }
}
