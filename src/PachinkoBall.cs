/*
 * Handles one pachinko ball's effects and contacts: on start it spawns an optional smoke effect
 * and plays its own hit sound, pegs and bucket areas it touches are reported to the
 * PachinkoBonusView, and other colliders with a hit sound play it. The view can also show expiry
 * or fly-up text, and setMultiplier swaps the sprite.
 */
using UnityEngine;

public class PachinkoBall : MonoBehaviour
{
		//  Public member data
		public PachinkoBonusView View;
		public GameObject SpawnEffectPrefab;
		public GameObject ExpireEffectPrefab;
		public FlyupText FlyupTextPrefab;
		public int Multiplier = 1;

        //  Use this for initialization
        private void Start ()
        {
        	Vector3 pos = this.transform.position;

        //  Spawn smoke.
        	if (this.SpawnEffectPrefab != null)
        	{
        		GameObject spawnEffect = Instantiate (SpawnEffectPrefab, pos, Quaternion.identity) as GameObject;
					}

					PachinkoHitSound pachinkoHitSound = this.GetComponent<PachinkoHitSound>();
					if (pachinkoHitSound != null)
					{
						pachinkoHitSound.Hit(false);
					}
		}

		public void Expire ()
		{
				//  Show expire effect
				Vector3 pos = this.transform.position;
				if (this.ExpireEffectPrefab != null)
				{
						GameObject expireEffect = Instantiate(ExpireEffectPrefab, pos, Quaternion.identity) as GameObject;
				}
		}

		public void FireText (string text)
		{
				//  Show flyup effect
				Vector3 pos = this.transform.position;
				// The fly-up text starts 75 units above the ball, and the same raised position is
				// passed to Fire.
				pos.y += 75;
				FlyupText flyupText = Instantiate(FlyupTextPrefab, pos, Quaternion.identity) as FlyupText;
				flyupText.Fire (text, pos);
		}

        public void setMultiplier(int newMultiplier)
        {
        	this.Multiplier = newMultiplier;

        	// Multipliers above 1 use the multiplier ball art; 1 or less restores the plain ball
        	// sprite.
        	if (this.Multiplier > 1)
        	{
        		this.GetComponent<tk2dSprite>().SetSprite("Pachinko_Ball_Multiplier");
				}
				else
				{
        		this.GetComponent<tk2dSprite>().SetSprite("Pachinko_Ball");
				}
		}

		void OnCollisionEnter2D (Collision2D collision)
		{
				PachinkoPeg peg = collision.gameObject.GetComponent<PachinkoPeg>();

				if (peg != null)
				{
						//  Notify our ball manager we've hit a peg.
						View.PegHit (this, peg);
				}
				else
				{
						// Contacts that are not pegs only play a sound; the view is not told about
						// them.
						PachinkoHitSound pachinkoHitSound = collision.gameObject.GetComponent<PachinkoHitSound>();

						if (pachinkoHitSound != null)
						{
								pachinkoHitSound.Hit(false);
						}
				}
		}
		
		void OnTriggerEnter2D (Collider2D other)
		{
				// Buckets are reached through trigger colliders, while pegs arrive as solid
				// collisions in OnCollisionEnter2D.
				PachinkoBucketArea bucket = other.GetComponent <PachinkoBucketArea> ();
				if (bucket != null)
				{
						//  Notify our ball manager we've hit the bucket.
						View.BucketHit (this, bucket);
				}
		}
}
