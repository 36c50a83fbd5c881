/*
 * Update emits on a fixed interval while playing, then ages every live particle, moving and fading
 * it, and destroys it when its life ends.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite particles rising from the object while it plays: one every V_delta_time seconds at a
/// random spot within V_spread, tinted C_particles, drifting up and fading out over V_life_time.
/// Stop removes them.
/// </summary>
public class FENNOVO_anim_particles : MonoBehaviour
{
	public Color C_particles = Color.white;
	public Sprite Spr_particle;
	public int V_size = 16;
	public float V_delta_time = 0.1f;
	public float V_life_time = 1f;
	public float V_speed = 60f;
	public float V_spread = 40f;

	class Particle
	{
		public UI2DSprite spr;
		public float age;
		public Vector3 velocity;
	}

	List<Particle> particles = new List<Particle>();
	bool isPlaying;
	float timer;

	public void Play()
	{
		isPlaying = true;
	}

	public void Stop()
	{
		isPlaying = false;
		foreach (Particle p in particles)
		{
			if (p.spr != null)
			{
				Destroy(p.spr.gameObject);
			}
		}
		particles.Clear();
	}

	void Update()
	{
		if (isPlaying && V_delta_time > 0)
		{
			timer += Time.deltaTime;
			// Emits one particle per whole interval elapsed: with V_delta_time 0.1, a 0.25 s frame
			// emits two and carries 0.05 over.
			while (timer >= V_delta_time)
			{
				timer -= V_delta_time;
				Emit();
			}
		}
		// Runs backwards so RemoveAt does not skip the following particle.
		for (int i = particles.Count - 1; i >= 0; i--)
		{
			Particle p = particles[i];
			p.age += Time.deltaTime;
			// A sprite destroyed elsewhere also drops its entry.
			if (p.spr == null || p.age >= V_life_time)
			{
				if (p.spr != null)
				{
					Destroy(p.spr.gameObject);
				}
				particles.RemoveAt(i);
				continue;
			}
			p.spr.transform.localPosition += p.velocity * Time.deltaTime;
			// Fades linearly: at age 0.5 of a 1 s life, alpha is half of C_particles.a.
			p.spr.alpha = C_particles.a * (1f - p.age / V_life_time);
		}
	}

	void Emit()
	{
		GameObject go = NGUITools.AddChild(gameObject);
		go.name = "particle";
		Particle p = new Particle();
		p.spr = go.AddComponent<UI2DSprite>();
		p.spr.sprite2D = Spr_particle;
		p.spr.width = p.spr.height = V_size;
		p.spr.color = C_particles;
		go.transform.localPosition = new Vector3(Random.Range(-V_spread, V_spread), Random.Range(-V_spread, V_spread) / 2f, 0);
		// Mostly upward, drifting sideways by at most a fifth of V_speed.
		p.velocity = new Vector3(Random.Range(-0.2f, 0.2f), 1f, 0) * V_speed;
		particles.Add(p);
	}
}
