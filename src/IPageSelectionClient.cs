/*
 * Paged UI client that reports its page count and shows a page by index.
 */
using JetBrains.Annotations;

public interface IPageSelectionClient
{
    int NumberOfPages();

    void ShowPage(int i);
}
