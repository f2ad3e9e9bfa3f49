// Stand-in for Unity's Material: a shader and named properties (colours, floats, ints, textures) kept as data.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private const string kColor = "_Color";
		private const string kMainTex = "_MainTex";
		private const int kDefaultRenderQueue = 2000;

		// Kept in a list (not a dictionary) so that Object.Instantiate's asset copy gets its own properties.
		private List<KeyValuePair<string, object>> itsProperties = new List<KeyValuePair<string, object>>();
		private int itsRenderQueue = -1;

		#region Constructors
		public Material(Shader theShader)
		{
			shader = theShader;
			name = theShader != null ? theShader.name : "";
		}

		public Material(Material theSource)
		{
			shader = theSource.shader;
			name = theSource.name;
			itsProperties = new List<KeyValuePair<string, object>>(theSource.itsProperties);
			itsRenderQueue = theSource.itsRenderQueue;
		}
		#endregion

		#region Properties
		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor(kColor); }
			set { SetColor(kColor, value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture(kMainTex); }
			set { SetTexture(kMainTex, value); }
		}

		public int renderQueue
		{
			// Unset (below 0) gives a fixed 2000 here; Unity instead reports the render queue of
			// the shader.
			get { return itsRenderQueue >= 0 ? itsRenderQueue : kDefaultRenderQueue; }
			set { itsRenderQueue = value; }
		}
		#endregion

		#region Set/Get
		public void SetColor(string theName, Color theValue)
		{
			SetProperty(theName, theValue);
		}

		public Color GetColor(string theName)
		{
			object aValue = GetProperty(theName);
			return aValue is Color ? (Color)aValue : Color.white;
		}

		public void SetFloat(string theName, float theValue)
		{
			SetProperty(theName, theValue);
		}

		public void SetInt(string theName, int theValue)
		{
			SetProperty(theName, theValue);
		}

		public void SetTexture(string theName, Texture theValue)
		{
			SetProperty(theName, theValue);
		}

		public Texture GetTexture(string theName)
		{
			return GetProperty(theName) as Texture;
		}

		/// <summary>
		/// Always true and activates nothing; Unity's SetPass sets up that shader pass for drawing
		/// and returns false when it cannot be used.
		/// </summary>
		public bool SetPass(int thePass)
		{
			return true;
		}
		#endregion

		#region Helpers
		private void SetProperty(string theName, object theValue)
		{
			for (int i = 0; i < itsProperties.Count; i++)
			{
				if (itsProperties[i].Key == theName)
				{
					itsProperties[i] = new KeyValuePair<string, object>(theName, theValue);
					return;
				}
			}
			itsProperties.Add(new KeyValuePair<string, object>(theName, theValue));
		}

		private object GetProperty(string theName)
		{
			foreach (KeyValuePair<string, object> aProperty in itsProperties)
			{
				if (aProperty.Key == theName)
				{
					return aProperty.Value;
				}
			}
			return null;
		}
		#endregion
	}
}
