/*
 * Holds a level: a width-by-height integer height map, spawn vertices with their count, and a
 * castle location with a flag for whether it is placed. Both constructors start with every cell
 * zero and nothing spawned, at 255 by 255 by default.
 */
using System.Collections;
using Microsoft.DirectX;

namespace lvlformat
{
	internal class clvlformat
	{
		public int width;
		public int height;
		public int[,] heightMap;
		public int numOfSpawnVerts;
		public ArrayList spawnVertices;
		public Vector3 castleLoc;
		public bool castleSpawned;

		public clvlformat()
		{
			spawnVertices = new ArrayList();
			width = 255;
			height = 255;
			heightMap = new int[width,height];

			for(int i=0;i<width;i++)
			{
				for(int j=0;j<height;j++)
				{
					this.heightMap[i,j] = 0;
				}
			}

			this.numOfSpawnVerts = 0;
			castleSpawned = false;
		}
		public clvlformat(int width, int height)
		{
			spawnVertices = new ArrayList();
			this.width = width;
			this.height = height;
			// The first index runs along width and the second along height.
			this.heightMap = new int[width,height];

			for(int i=0;i<width;i++)
			{
				for(int j=0;j<height;j++)
				{
					this.heightMap[i,j] = 0;
				}
			}

			this.numOfSpawnVerts = 0;
			castleSpawned = false;
		}
	}
}
