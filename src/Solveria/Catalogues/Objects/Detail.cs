/*
 * Turns the product name into a file-safe name by replacing each invalid filename character with
 * '_'.
 */
using System.IO;

namespace Solveria.Catalogues.Objects
{
	public class Detail : Common.Objects.BaseProduct
	{
		public string GetName() {
			string fileName = this.Name;
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(c, '_');
			}
			return fileName;
		}
	}
}
